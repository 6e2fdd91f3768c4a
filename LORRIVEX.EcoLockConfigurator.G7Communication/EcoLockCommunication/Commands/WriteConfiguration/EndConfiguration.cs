using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Common;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.WriteConfiguration
{
    /// <summary>
    /// Sent with no payload to end a session begun with GRStartConfig.
    /// </summary>
    [CommandName("GREndConfig")]
    public class EndConfigurationRequest : IRequest
    {
    }

    [CommandName("GREndConfigResult")]
    public class EndConfigurationResponse : IResponse
    {
        /// <summary>
        /// Gets or sets the state of the Lock when accepting the command.
        /// </summary>
        public int State { get; set; }
    }
}
