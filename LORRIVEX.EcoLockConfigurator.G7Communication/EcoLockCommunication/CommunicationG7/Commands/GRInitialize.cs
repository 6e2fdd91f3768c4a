/*
 * Request and response pair for GRInitialize. The request carries five flags under short
 * Newtonsoft JSON names, and the response returns only an integer State.
 */
using Newtonsoft.Json;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands
{
    [CommandName("GRInitialize")]
    public class InitializeRequest : IRequest
    {
        /// <summary>
        /// A new request sends DelWLst as false and the other four flags as true unless they are
        /// changed before sending.
        /// </summary>
        [JsonProperty("DelWLst")]
        public bool DeleteWhiteList { get; set; } = false;
        [JsonProperty("DelM")]
        public bool DeleteMasterCards { get; set; } = true;
        [JsonProperty("DelALst")]
        public bool DeletePersonalLockerList { get; set; } = true;
        [JsonProperty("RstL")]
        public bool ResetLockerConfiguration { get; set; } = true;
        [JsonProperty("LdDef")]
        public bool LoadDefaultValues { get; set; } = true;
    }

    [CommandName("GRInitializeResult")]
    public class InitializeResponse : IResponse
    {
        public int State { get; set; }
    }
}
