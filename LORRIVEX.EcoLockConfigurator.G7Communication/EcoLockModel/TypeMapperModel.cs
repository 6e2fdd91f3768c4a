/*
 * Holds the JSON data read by PatchEcoLockTypeConverterData: extra BLE firmware thresholds and
 * lock type names keyed by integer.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel
{
    public class TypeMapperModel
    {
        public Dictionary<int, string> LockTypeBLEFirmwareMapper { get; set; }
        public Dictionary<int, string> LockTypeToNameMapper { get; set; }
    }
}
