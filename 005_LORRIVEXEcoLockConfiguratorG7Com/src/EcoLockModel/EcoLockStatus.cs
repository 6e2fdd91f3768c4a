namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel
{
    /// <summary>
    /// Status of the lock
    ///     Normal:       Normal Operation
    ///     Bootloader: Used in Bootloader Mode
    /// </summary>
    public enum EcoLockStatus
    {
        /// <summary>
        /// Normal operation versus bootloader mode.
        /// </summary>
        Normal,
        Bootloader
    }
}
