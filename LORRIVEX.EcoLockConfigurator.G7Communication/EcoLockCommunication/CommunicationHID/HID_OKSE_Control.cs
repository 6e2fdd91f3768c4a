/*
 * Control payload for HID requests: a SamCommand, a data string, and nullable KeepBuffer and
 * Chaining flags that stay null unless set.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID.Enums;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID
{
    public class HID_OKSE_Control
    {
        public SamCommand Command { get; set; }
        public string Data { get; set; }
        public bool? KeepBuffer { get; set; }
        public bool? Chaining { get; set; }
    }
}
