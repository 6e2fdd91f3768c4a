/*
 * Empty GRBatteryReset request and its GRBatteryResetResult response, which carries only an
 * integer State.
 */
using System.Text.Json.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.LockPeripheral
{
    [CommandName("GRBatteryReset")]
    public class BatteryAlarmResetRequest : IRequest { }

    [CommandName("GRBatteryResetResult")]
    public class BatteryAlarmResetResponse : IResponse
    {
        public int State { get; set; }
    }
}
