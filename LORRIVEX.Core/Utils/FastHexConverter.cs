namespace LORRIVEX.Core.Utils
{
    /// <summary>
    /// Converts bytes to hex text: two upper-case digits per byte, no separators.
    /// </summary>
    public static class FastHexConverter
    {
        public static string ByteArrayToHex(byte[] data)
        {
            return Convert.ToHexString(data);
        }
    }
}
