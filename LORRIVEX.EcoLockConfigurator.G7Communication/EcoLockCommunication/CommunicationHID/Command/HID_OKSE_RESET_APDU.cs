/*
 * HID request with the same shape as the get-state request: TID plus HID_OKSE_Control.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID.Command
{
    public class HID_OKSE_RESET_APDU : IHidRequest
    {
        public int TID { get; set; }

        public HID_OKSE_Control HID_OKSE_Control { get; set; }
    }
}
