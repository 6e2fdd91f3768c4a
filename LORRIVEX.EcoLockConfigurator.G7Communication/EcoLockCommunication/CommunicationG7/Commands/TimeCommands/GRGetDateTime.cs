/*
 * Empty GRGetDateTime request and its result, whose DT key is mapped into a DateTime by
 * Newtonsoft.
 */
using System;
using Newtonsoft.Json;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.TimeCommands
{
    [CommandName("GRGetDateTime")]
    public class GetDateTimeRequest : IRequest { }

    [CommandName("GRGetDateTimeResult")]
    public class GetDateTimeResponse : IResponse
    {
        [JsonProperty("DT")]
        public DateTime Date { get; set; }
    }
}
