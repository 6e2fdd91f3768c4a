/*
 * Card radio standards numbered 0 to 5, then 8 to 12 (6 and 7 are skipped), with ALL at 255, the
 * largest byte value.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel
{
    public enum RFIDStandard
    {
        LEGIC,
        ISO15693,
        ISO14443A,
        ISO14443B,
        INSIDE_SECURE,
        SONY_FELICA,
        LF_FSK = 8,
        LF_ASK,
        LF_PSK,
        LF_HITAG,
        BLE,
        ALL = 255
    }
}
