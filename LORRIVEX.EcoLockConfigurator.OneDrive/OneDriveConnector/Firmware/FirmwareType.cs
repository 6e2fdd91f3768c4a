/*
 * Categories a firmware file is sorted into; Unknown is the fallback.
 */
namespace LORRIVEX.EcoLockConfigurator.OneDriveConnector.Firmware;

public enum FirmwareType
{
    Unknown = 0,
    Lock = 1,
    Reader = 2,
    BLE = 3,
    Configuration = 4,
    HID = 5,
}
