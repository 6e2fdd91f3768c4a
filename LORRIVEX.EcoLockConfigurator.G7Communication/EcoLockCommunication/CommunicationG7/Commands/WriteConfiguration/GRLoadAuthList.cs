/*
 * GRLoadAuthList request, internal to the assembly, carrying one card's CID and IdType. The public
 * GRLoadAuthListResult response returns only an integer State.
 */
using Newtonsoft.Json;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.WriteConfiguration
{
    [CommandName("GRLoadAuthList")]
    internal class WritePersonalLockerCardsRequest : IRequest
    {
        [JsonProperty("CID")]
        public string CID { get; set; } = default!;
        
        [JsonProperty("IdType")]
        public int IdType { get; set; }
    }
    
    [CommandName("GRLoadAuthListResult")]
    public class WritePersonalLockerCardsResponse : IResponse
    {
        public int State { get; set; }
    }
}
