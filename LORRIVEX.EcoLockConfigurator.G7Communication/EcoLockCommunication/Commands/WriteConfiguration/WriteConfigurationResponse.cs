/*
 * Reply to GRWriteConfig, carrying a single integer State.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.WriteConfiguration;

[CommandName("GRWriteConfigResult")]
public class WriteConfigurationResponse : IResponse
{
    public int State { get; set; }
}
