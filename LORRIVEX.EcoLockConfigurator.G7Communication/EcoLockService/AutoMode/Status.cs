namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode
{
    /// <summary>
    /// Status of the automode procedure
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Progress states of automode. WaitingForServiceKey needs the user to act.
        /// </summary>
        Inactive,
        Active,
        Error,
        Successful,
        WaitingForServiceKey,
        NotSupported,
        Stopped,
        Success = Successful
    }
}
