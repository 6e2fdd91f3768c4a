/*
 * Describes one firmware found on disk, with its category, version text, firmware file and
 * optional .info file, and derives the category from the folder that lies directly below
 * "lock_firmware" in a path.
 */
using System;
using System.IO;
using System.Linq;

namespace LORRIVEX.EcoLockConfigurator.OneDriveConnector.Firmware
{
    public class LocalFirmwareFile
    {
        public FirmwareType FirmwareFolderType { get; set; }

        public string Version { get; set; }

        public FileInfo InfoFile { get; set; }


        public FileInfo FirmwareFile { get; set; }

        public FirmwareType FirmwareTypeConverter(string filePath)
        {
            string[] folders = filePath.Replace("\\", "/").Split("/");
            string searchStringLockFirmware = "lock_firmware";


            // Find the index of the folder named like the search string
            int indexOfLockFirmware = Array.IndexOf(folders, searchStringLockFirmware);

            // E.g. ".../lock_firmware/Reader_module/2.0/fw.bin" gives Reader; without a
            // "lock_firmware" segment IndexOf returns -1, so the first path segment is tested
            // instead.
            string decidingFolder = folders[indexOfLockFirmware +1];

            switch (decidingFolder)
            {
                case "BLE_module":
                    return FirmwareType.BLE;

                case "Reader_module":
                    return FirmwareType.Reader;

                case "Configuration":
                    return FirmwareType.Configuration;
                case "HID_Module":
                    return FirmwareType.HID;
                default:
                    // Any other folder counts as Lock only when it equals, case-sensitively, a
                    // folder name in LockTypeFwFolder.LookupTable.
                    if (FirmwareAccess.LockTypeFwFolder.LookupTable.ContainsValue(decidingFolder))
                    {
                        return FirmwareType.Lock;
                    }
                    break;
            }


            return FirmwareType.Unknown;
        }
    }
}
