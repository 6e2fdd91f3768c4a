/*
 * Numbers four folder kinds from zero, Lock through Config, and unlike FirmwareType has no Unknown
 * or HID member.
 */
namespace LORRIVEX.EcoLockConfigurator.OneDriveFiles.OneDriveAccess
{
    public enum LockerFolderType
    {
        Lock = 0,
        Reader = 1,
        BLE = 2,
        Config = 3,
    }
}
