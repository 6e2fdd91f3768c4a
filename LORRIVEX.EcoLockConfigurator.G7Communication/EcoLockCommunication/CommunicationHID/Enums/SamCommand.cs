/*
 * Command codes 0 to 3 for the HID secure access module exchange.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID.Enums
{
    public enum SamCommand
    {
        HID_OKSE_INVALID = 0x00,
        HID_OKSE_GET_STATE = 0x01,
        HID_OKSE_RESET_APDU = 0x02,
        HID_OKSE_TRANSMIT_APDU = 0x03
    }
}
