using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Common;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.WriteConfiguration
{
    /// <summary>
    /// Opens the session in which GRWriteConfig requests are sent. State reports whether the lock
    /// accepted it.
    /// </summary>
    [CommandName("GRStartConfig")]
    public class StartConfigurationRequest : IRequest
    {
    }

    [CommandName("GRStartConfigResult")]
    public class StartConfigurationResponse : IResponse
    {
        /// <summary>
        /// Gets or sets the state of the Lock when accepting the command.
        /// </summary>
        public int State { get; set; }
    }
}
