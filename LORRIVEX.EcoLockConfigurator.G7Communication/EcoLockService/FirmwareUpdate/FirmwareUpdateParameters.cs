/*
 * Bundles a firmware file path, a version string and a skip flag as plain settable properties.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;

public class FirmwareUpdateParameters
{
    public string FwFile { get; set; }
    public string FwVersion { get; set; }
    public bool SkipIfAlreadyInstalled { get; set; }
}
