/*
 * The GRSetDateTime request sends a DateTime under the JSON key DT, and GRSetDateTimeResult
 * returns an integer State under the key State.
 */
using System;
using Newtonsoft.Json;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.TimeCommands
{
    [CommandName("GRSetDateTime")]
    public class SetDateTimeRequest : IRequest
    {
        [JsonProperty("DT")]
        public DateTime Date { get; set; }
    }

    [CommandName("GRSetDateTimeResult")]
    public class SetDateTimeResponse : IResponse
    {
        [JsonProperty("State")]
        public int State { get; set; }
    }
}
