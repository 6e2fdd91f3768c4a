/*
 * HID request holding a transaction number TID and a HID_OKSE_Control payload.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID.Command
{
    public class HID_OKSE_GET_STATE : IHidRequest
    {
        public int TID { get; set; }

        public HID_OKSE_Control HID_OKSE_Control { get; set; }
    }
}
