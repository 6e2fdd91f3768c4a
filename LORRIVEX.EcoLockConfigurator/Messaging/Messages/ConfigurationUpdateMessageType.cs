namespace LORRIVEX.EcoLockConfigurator.Messaging.Messages
{
    public enum ConfigurationUpdateMessageType
    {
        /// <summary>
        /// A configuration to show in place of the current one (null clears it).
        /// </summary>
        New,
        /// <summary>
        /// The description of a configuration changed.
        /// </summary>
        Renamed
    }
}
