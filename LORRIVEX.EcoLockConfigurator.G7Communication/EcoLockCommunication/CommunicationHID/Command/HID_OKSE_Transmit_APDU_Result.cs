namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID.Command
{
    /// <summary>
    /// Represents the transmit apdu command response.
    /// </summary>
    public class HID_OKSE_Transmit_APDU_Result : IHidResponse
    {
        /// <summary>
        /// Result of an APDU transmit, matched to its request by TID.
        /// </summary>
        public int TID { get; set; }

        public HID_OKSE_ControlResult HID_OKSE_ControlResult { get; set; }

    }
}
