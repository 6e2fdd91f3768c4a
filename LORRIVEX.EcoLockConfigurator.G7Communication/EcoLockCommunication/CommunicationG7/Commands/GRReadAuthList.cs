/*
 * Request and response pair for GRReadAuthList. The request may name one carrier by CID, and the
 * response lists card entries read from the JSON array named values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands
{
    [CommandName("GRReadAuthList")]
    public class PersonalLockerCardRequest : IRequest
    {
        /// <summary>
        /// With NullValueHandling.Ignore, a null CarrierIdentifier drops the CID key from the
        /// request JSON entirely.
        /// </summary>
        [JsonProperty("CID", NullValueHandling = NullValueHandling.Ignore)]
        public string CarrierIdentifier { get; set; }
    }
    
    [CommandName("GRReadAuthListResult")]
    public class PersonalLockerCardResponse : IResponse
    {
        [JsonProperty("values")]
        public List<PersonalCardEntry> allCards { get; set; }

        public class PersonalCardEntry
        {
            [JsonProperty("CID")]
            public string CarrierIdentifier { get; set; } = default!;
            
            public string GetCID => CarrierIdentifier;
        }
    }
}
