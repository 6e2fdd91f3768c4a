/*
 * Internal request and response pair for BLEModuleStartBootloader. The request has no fields, and
 * the result returns only an integer State.
 */
using System.Text.Json.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.LockPeripheral
{
    [CommandName("BLEModuleStartBootloader")]
    internal class BLEStartBootloaderRequestNEW : IRequest { }
    
    [CommandName("BLEModuleStartBootloaderResult")]
    internal class BLEStartBootloaderResponseNEW : IResponse
    {
        public int State { get; set; }
    }
}
