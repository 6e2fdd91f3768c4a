/*
 * A second GRReadAuthList pair in its own namespace. The internal request has no fields, and the
 * response maps the CID, AddedToList and IdType keys of each values entry to cardId, addDate and
 * id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.ReadConfiguration
{
    [CommandName("GRReadAuthList")]
    internal class PersonalLockerCardRequest : IRequest { }
    
    [CommandName("GRReadAuthListResult")]
    public class PersonalLockerCardResponse : IResponse
    {
        [JsonProperty("values")]
        public List<CardEntry> cardData { get; set; }

        public class CardEntry
        {
            [JsonProperty("CID")]
            public string cardId { get; set; }
            
            [JsonProperty("AddedToList")]
            public string addDate { get; set; }
            
            [JsonProperty("IdType")]
            public int id { get; set; }
        }
    }
}
