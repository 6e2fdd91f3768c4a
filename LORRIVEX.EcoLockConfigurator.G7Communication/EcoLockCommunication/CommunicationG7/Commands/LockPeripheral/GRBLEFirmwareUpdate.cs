/*
 * Two parallel request and response pairs, one under SendQN90XX and one under BLEModuleUpdate.
 * Each request sends a Data string, and each result returns a State plus a RespData string. The
 * BLEModuleUpdate pair is internal to the assembly.
 */
using System.Text.Json.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.LockPeripheral
{
    [CommandName("SendQN90XX")]
    public class BLEFirmwareUpdateRequest : IRequest
    {
        public string Data { get; set; }
    }
    
    [CommandName("BLEModuleUpdate")]
    internal class BLEFirmwareUpdateRequestNEW : IRequest
    {
        public string Data { get; set; }
    }

    [CommandName("SendQN90XXResult")]
    public class BLEFirmwareUpdateResponse : IResponse
    {
        public int State { get; set; }
        public string RespData { get; set; }
    }
    
    [CommandName("BLEModuleUpdateResult")]
    internal class BLEFirmwareUpdateResponseNEW : IResponse
    {
        public int State { get; set; }
        public string RespData { get; set; }
    }
}
