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
        Bootloader,
        /// <summary>
        /// Normal operation seen from the firmware view: the lock answers and reports what it can
        /// update.
        /// </summary>
        Passive = Normal
    }
}
