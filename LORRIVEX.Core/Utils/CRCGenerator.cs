namespace LORRIVEX.Core.Utils
{
    /// <summary>
    /// 16-bit CRCs used by the device protocols. With computeReverse the two bytes of the result
    /// are swapped (low byte first).
    /// </summary>
    public static class CRCGenerator
    {
        /// <summary>
        /// ISO/IEC 13239 (CRC-16/X-25): polynomial 0x1021 reflected, start 0xFFFF, result inverted.
        /// </summary>
        public static ushort CalculateISOIEC13239CRC(byte[] data, bool computeReverse)
        {
            return Finish((ushort)~Reflected(data, 0x8408, 0xFFFF), computeReverse);
        }

        /// <summary>
        /// CRC-CCITT: polynomial 0x1021, start 0xFFFF, most significant bit first, no inversion.
        /// </summary>
        public static ushort CalculateCCITTCRC(byte[] data, bool computeReverse)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return Finish(crc, computeReverse);
        }

        /// <summary>
        /// CRC-16 (ARC): polynomial 0x8005 reflected, start 0x0000, no inversion.
        /// </summary>
        public static ushort CalculateCRC16CRC(byte[] data, bool computeReverse)
        {
            return Finish(Reflected(data, 0xA001, 0x0000), computeReverse);
        }

        private static ushort Reflected(byte[] data, ushort reflectedPolynomial, ushort crc)
        {
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ reflectedPolynomial) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        private static ushort Finish(ushort crc, bool computeReverse)
        {
            return computeReverse ? (ushort)((crc << 8) | (crc >> 8)) : crc;
        }
    }
}
