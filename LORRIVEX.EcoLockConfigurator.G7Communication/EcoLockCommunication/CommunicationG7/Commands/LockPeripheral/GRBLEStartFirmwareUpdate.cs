/*
 * Empty StartQN90XXBootloader request and its StartQN90XXBootloaderResult response, which carries
 * only an integer State.
 */
using System.Text.Json.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.LockPeripheral
{
    [CommandName("StartQN90XXBootloader")]
    public class BLEStartFirmwareUpdateRequest : IRequest { }

    [CommandName("StartQN90XXBootloaderResult")]
    public class BLEStartFirmwareUpdateResponse : IResponse
    {
        public int State { get; set; }
    }
}
