namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate
{
    /// <summary>
    /// Status of the FirmwareUpdate procedure
    /// </summary>
    public enum FirmwareUpdateStatus
    {
        /// <summary>
        /// lock ist restarted to G7 ntg
        /// </summary>
        RestartToNtg,

        /// <summary>
        /// the lock is current active
        /// </summary>
        Active,

        /// <summary>
        /// Lock is restarted to normal Lock
        /// </summary>
        RestartToNormal,

        /// <summary>
        /// Lock is restarted to normal Lock and warting for sevice key
        /// </summary>
        RestartAndWaitForServiceKey,

        /// <summary>
        /// the update is done
        /// </summary>
        Done
    }
}
