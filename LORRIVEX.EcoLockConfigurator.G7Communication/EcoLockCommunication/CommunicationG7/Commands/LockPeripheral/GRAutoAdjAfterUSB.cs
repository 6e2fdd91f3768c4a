/*
 * Empty GRAutoAdjAfterUSB request and its GRAutoAdjAfterUSBResult response, which reports only an
 * integer State.
 */
using System.Text.Json.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.LockPeripheral
{
    [CommandName("GRAutoAdjAfterUSB")]
    public class AntennaAdjustmentRequest : IRequest { }

    [CommandName("GRAutoAdjAfterUSBResult")]
    public class AntennaAdjustmentResponse : IResponse
    {
        public int State { get; set; }
    }
}
