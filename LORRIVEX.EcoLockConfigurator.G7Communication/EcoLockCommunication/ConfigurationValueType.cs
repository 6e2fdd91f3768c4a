namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication
{
    /// <summary>
    /// These numbers are the wire codes in "T". The values run on from 1, then HEX_STR_PASSWORD
    /// jumps to 22, so inserting a member shifts the later codes.
    /// </summary>
    public enum ConfigurationValueType
    {
        BYTE = 1,
        WORD,
        DWORD,
        BOOL,
        HEX_STR,
        PRINT_STR,
        NUMBER_STR,
        UTCTIME,
        DAYS_SINCE,
        SECS_SINCE,
        VALUE_LIST,
        IP_ADDRESS,
        DECIAML,
        STRING_PASSWORD,
        HEX_STR_PASSWORD = 22,
        /// <summary>
        /// The names the configuration views use for the same codes: BOOL, the unsigned numbers,
        /// the two counters in seconds and days, and the value list.
        /// </summary>
        ConfigurationValueType_Bool = BOOL,
        ConfigurationValueType_Unsigned_Char = BYTE,
        ConfigurationValueType_Unsigned_Short = WORD,
        ConfigurationValueType_Unsigned_Int = DWORD,
        ConfigurationValueType_Signed_Continuous_Timer = SECS_SINCE,
        ConfigurationValueType_Signed_Period = DAYS_SINCE,
        ConfigurationValueType_Pin_Collection = VALUE_LIST
    }
}
