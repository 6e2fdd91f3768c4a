/*
 * Request body for GRReadConfig that selects a group path and an item; since ItemID is an int,
 * Newtonsoft always writes it, as 0 when it is unset.
 */
using Newtonsoft.Json;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.ReadConfiguration;

[CommandName("GRReadConfig")]
public class ConfigurationRequest : IRequest
{
    [JsonProperty("GID", NullValueHandling = NullValueHandling.Ignore)]
    public int[]? GroupId { get; set; }
    
    [JsonProperty("ItemId", NullValueHandling = NullValueHandling.Ignore)]
    public int ItemID { get; set; }
}
