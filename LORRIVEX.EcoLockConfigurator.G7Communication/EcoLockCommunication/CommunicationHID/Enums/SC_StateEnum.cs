/*
 * Byte-sized states of a smart card link, running from power off through reset and the ATR, PPS
 * and IFS exchanges to active idle or waiting.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID.Enums
{
    public enum SC_StateEnum : byte
    {
        SC_STATE_POWER_OFF = 0,
        SC_STATE_RESET = 1,
        SC_STATE_WAIT_ATR = 2,
        SC_STATE_WAIT_PPS = 3,
        SC_STATE_WAIT_IFS = 4,
        SC_STATE_ACTIVE_IDLE = 5,
        SC_STATE_ACTIVE_WAIT_RESPONSE = 6
    }
}
