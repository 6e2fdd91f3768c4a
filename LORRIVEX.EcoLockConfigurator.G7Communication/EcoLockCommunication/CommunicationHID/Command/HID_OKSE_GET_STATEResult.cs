/*
 * HID response carrying a transaction number TID and a HID_OKSE_ControlResult payload.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID.Command
{
    public class HID_OKSE_GET_STATEResult : IHidResponse
    {
        public int TID { get; set; }

        public HID_OKSE_ControlResult HID_OKSE_ControlResult { get; set; }

    }
}
