/*
 * Result payload of HID responses: an integer State, an SC_StateEnum value, ATR and APDU_RSP
 * strings, and an integer ReaderStatus.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID.Enums;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID
{
    public class HID_OKSE_ControlResult
    {
        public int State { get; set; }
        public SC_StateEnum SC_State { get; set; }
        public string ATR { get; set; }
        public string APDU_RSP { get; set; }
        public int ReaderStatus { get; set; }
    }
}
