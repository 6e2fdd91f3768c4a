namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings
{
    /// <summary>
    /// Values 0 to 23 are implicit and follow declaration order. TCOS, PINCODE and BLE_DIRECT have
    /// fixed codes.
    /// </summary>
    public enum CardType
    {
        /// <summary>
        /// no card detected (yet?)
        /// </summary>
        Unknown,
        LEGIC_PRIME,
        LEGIC_ADVANT,
        MIFARE_ULTRALIGHT,
        /// <summary>
        /// Mifare Classic 1k (incl. clone cards)
        /// </summary>
        MIFARE_CLASSIC_1K,
        MIFARE_CLASSIC_4K,
        MIFARE_PLUS_SL2_2K,
        MIFARE_PLUS_SL2_4K,
        MIFARE_PLUS_SL3,
        MIFARE_DESFIRE,
        MIFARE_VIRTUAL_CARD,
        ISO15693,
        ISO14443_4,
        PELNOREX_CONNECT,
        HID_ICLASS,
        APPLE_PASS,
        HID_PX_26Bit,
        HID_PX_34Bit,
        HID_PX_35Bit,
        HID_PX_37Bit,
        HID_PX_40Bit,
        EM_4100,
        HITAG_32Bit,
        SONY_FELICA,
        /// <summary>
        /// Explicit codes are used from here, so appending members above would not collide with
        /// these.
        /// </summary>
        TCOS = 0x99,
        PINCODE = 0xA0,
        BLE_DIRECT = 0xA1,
        /// <summary>
        /// Any card type that is not a known one.
        /// </summary>
        Default = Unknown
    }
}
