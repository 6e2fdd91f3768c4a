/*
 * Bluetooth chip families a lock may carry, with None at 0.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel
{
    public enum BLEChipType
    {
        None,
        Quintic,
        NRF52,
        Silabs,
        STM32WB
    }
}
