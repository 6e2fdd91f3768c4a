using Newtonsoft.Json.Linq;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication
{
    /// <summary>
    /// The wire wrapper of a JSON command: {"Command":"GRAlive","Payload":{...}}. A reply carries
    /// the request's command name followed by "Result".
    /// </summary>
    public class Envelope
    {
        public string Command { get; set; }

        public JToken Payload { get; set; }
    }
}
