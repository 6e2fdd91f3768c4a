/*
 * Holds device identity parsed from a byte block and tells whether an article number or type id
 * counts as unsupported. FromByteArray reads fixed-width ASCII fields. With 35 or more bytes it
 * fills the firmware, hardware and bootloader versions, the serial and article numbers, the device
 * type and the lock count. With fewer bytes it reads a shorter layout of firmware and hardware
 * versions, article number and a one-character reader type. UnsupportedType checks membership in
 * UnsupportedTypeEnum.
 */
using System;
using System.Text;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands
{
    public class NTGDeviceInfo
    {
        public int DeviceType = 0;
        public byte NumberOfLocks = 0;

        public string FirmwareVersion = string.Empty;
        public string HardwareVersion = string.Empty;
        public string BootloaderVersion = string.Empty;
        public string SerialNumber = string.Empty;
        public string ArticleNumber = string.Empty;
        public string ReaderType = string.Empty;

        public bool UnsupportedType(string articleNumber = null, int typeID = -1)
        {
            // With no article number, a negative typeID such as the default -1 counts as
            // unsupported; otherwise typeID must be a defined UnsupportedTypeEnum value, so 0x53
            // returns true and 0x01 returns false.
            if(string.IsNullOrWhiteSpace(articleNumber))
            {
                return typeID <= -1 || Enum.IsDefined(typeof(UnsupportedTypeEnum), typeID);
            }
            else
            {
                // int.Parse throws FormatException on text that is not an integer. For example,
                // "1107737" parses to 0x10E719, which is defined, so the result is true.
                int articleId = int.Parse(articleNumber);
                return Enum.IsDefined(typeof(UnsupportedTypeEnum), articleId);
            }
        }

        public bool FromByteArray(byte[] data)
        {
            // Both branches return true, so only an exception signals a failed parse. The short
            // layout reads up to offset 18 and needs at least 19 bytes; shorter input makes
            // GetString throw.
            if (data.Length >= 35)
            {
                FirmwareVersion = Encoding.ASCII.GetString(data, 0, 5);
                HardwareVersion = Encoding.ASCII.GetString(data, 5, 5);
                BootloaderVersion = Encoding.ASCII.GetString(data, 10, 5);
                SerialNumber = Encoding.ASCII.GetString(data, 15, 10);
                ArticleNumber = Encoding.ASCII.GetString(data, 25, 8);
                DeviceType = data[33];
                NumberOfLocks = data[34];

                return true;
            }
            else
            {
                FirmwareVersion = Encoding.ASCII.GetString(data, 0, 5);
                HardwareVersion = Encoding.ASCII.GetString(data, 0 + 5, 5);
                ArticleNumber = Encoding.ASCII.GetString(data, 0 + 10, 8);
                ReaderType = Encoding.ASCII.GetString(data, 0 + 18, 1);

                return true;
            }
        }

        public enum ControllerDeviceType : byte
        {
            LORRIVEX_SMART_CONTROLLER_S_7000 = 0x01,
            LORRIVEX_NET_CONTROLLER_S_7000_F_ISO = 0x02,
            LORRIVEX_NET_CONTROLLER_S_7000_B = 0x03
        }

        public enum UnsupportedTypeEnum 
        {
            LORRIVEX_Eco_Sidelock_7000_BA_CardNET = 0x51,
            LORRIVEX_Eco_Sidelock_7000_BA_OSS = 0x52,
            LORRIVEX_Eco_Lock_7100_BA_CardNET = 0x53,
            LORRIVEX_Eco_Lock_7100_BA_OSS = 0x54,
            LORRIVEX_Eco_Doorlock_7100_BA_CardNET = 0x55,
            LORRIVEX_Eco_Doorlock_7100_BA_OSS = 0x56,

            GL7p_2300_CardNET = 0x10E719,
            GL7p_3300_CardNET = 0x10E71B,
            GL7p_3301_CardNET = 0x10E71D,
            GL7p_3302_CardNET = 0x10E71F,

            GL7p_2300_OSS = 0x10E71A,
            GL7p_3300_OSS = 0x10E71E,
            GL7p_3301_OSS = 0x10E71C,
            GL7p_3302_OSS = 0x10E720,

            LORRIVEX_ECO_Side_Lock_7000_NW_BA_CardNET = 0x10DCD7,
            LORRIVEX_ECO_Side_Lock_7000_NW_BA_OSS = 0x10E1A7,

            LORRIVEX_ECO_Lock_7100_NW_BA_CardNET = 0x10E5CF,
            LORRIVEX_ECO_Lock_7100_NW_BA_OSS = 0x10E5D0
        }

    }
}
