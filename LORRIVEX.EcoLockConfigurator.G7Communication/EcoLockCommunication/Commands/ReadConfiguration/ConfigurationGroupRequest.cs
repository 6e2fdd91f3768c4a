namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.ReadConfiguration;

/// <summary>
/// Asks the lock for the names of its configuration groups.
/// </summary>
[CommandName("GRGetConfigGroupName")]
public class ConfigurationGroupRequest : IRequest
{
    // This Requests has no extra data
}
