/*
 * Holds a lock type number, a version string and two archive file records, one for an info file
 * and one for a firmware file.
 */
using LORRIVEX.EcoLockConfigurator.OneDriveFiles.OneDriveAccess;

namespace LORRIVEX.EcoLockConfigurator.OneDriveFiles.Firmware
{
    public class MicrosoftGraphFirmwareFile
    {
        public int LockType { get; set; }
        public string Version { get; set; } = null!;
        public MicrosoftGraphFileInfo InfoFile { get; set; } = null!;
        public MicrosoftGraphFileInfo FirmwareFile { get; set; } = null!;
    }
}
