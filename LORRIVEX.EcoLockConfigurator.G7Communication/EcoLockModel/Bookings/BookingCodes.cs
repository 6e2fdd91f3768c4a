namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings
{
    /// <summary>
    /// Booking codes as stored by the lock. The values are protocol codes and must not be
    /// renumbered.
    /// </summary>
    public enum BookingCode
    {
        /// <summary>
        /// Breakup Alarm triggered
        /// </summary>
        BreakupAlarm = 0x10,

        /// <summary>
        /// Lock opened 
        /// </summary>
        LockerOpened = 0x20,

        /// <summary>
        /// Lock closed
        /// </summary>
        LockerClosed = 0x21,

        /// <summary>
        /// Opened with masetercard
        /// </summary>
        LockerOpenedWithMasterCard = 0x22,

        /// <summary>
        /// Closed with mastercard
        /// </summary>
        LockerClosedWithMasterCard = 0x23,

        /// <summary>
        /// Opening Failed
        /// </summary>
        LockerOpenFailed = 0x24,

        /// <summary>
        /// Closing Failed
        /// </summary>
        LockerClosedFailes = 0x25,

        /// <summary>
        /// A prelock booking code distinct from PreLock at 0x40.
        /// </summary>
        PLPreLock = 0x26,

        /// <summary>
        /// Preassignment allocated user
        /// </summary>
        PreLock = 0x40,

        /// <summary>
        /// Preassingment failed
        /// </summary>
        PreLockFailed = 0x41,

        /// <summary>
        /// Preassingment closed
        /// </summary>
        PreLockClosed = 0x42,

        /// <summary>
        /// Break Up was quit again
        /// </summary>
        BreakupAlarmQuit = 0x97,

        /// <summary>
        /// Automatically opened
        /// </summary>
        AutomaticallyOpened = 0x98,

        /// <summary>
        /// Blocked card tried opening
        /// </summary>
        BlockingCard = 0x99,

        /// <summary>
        /// Reset to factory defaults
        /// </summary>
        FactoryReset = 0xA0,

        /// <summary>
        /// On Startup the Bookinglist has been reseted (On all sixes )
        /// </summary>
        FailedToRestoreBookingList = 0xA1,

        /// <summary>
        /// Configuration has been modified
        /// </summary>
        ConfigurationApplied = 0xB0,

        /// <summary>
        /// Unknown booking code
        /// </summary>
        Unknown = 0xB1
    }

    /// <summary>
    /// System log codes numbered implicitly from 0. Their order is their value, so new members go
    /// only before Unknown.
    /// </summary>
    public enum BookingCodesSystem
    {
        /// <summary>
        /// Surpress logs
        /// </summary>
        NoLog,

        /// <summary>
        /// USB connection event.
        /// </summary>
        USBConnected,

        /// <summary>
        /// Configfile applied via RFID config card
        /// </summary>
        ConfigChanged,

        /// <summary>
        /// Mastercard number changed
        /// </summary>
        MastercardLoaded,

        /// <summary>
        /// Device clock set.
        /// </summary>
        TimeWasSet,

        /// <summary>
        /// Factory Reset
        /// </summary>
        FactoryReset,

        /// <summary>
        /// Serive mode activated via RFIF card/LED (apped to 5th system byte)
        /// </summary>
        ServiceMode,

        /// <summary>
        /// Alarm Triggered (appended to 5th system byte)
        /// </summary>
        Alarm,

        /// <summary>
        /// Alarm Quit hidden event
        /// </summary>
        AlarmQuit,

        /// <summary>
        /// FW Update triggered
        /// </summary>
        FWUpdateTriggered,

        /// <summary>
        /// Mastercard list cleared
        /// </summary>
        MasterCardListCleared,

        /// <summary>
        /// Supermastercard list cleared
        /// </summary>
        SuMastercardlistCleared,

        /// <summary>
        /// Pre-Lock cards cleared
        /// </summary>
        PLCardsCleared,

        /// <summary>
        /// PreLock card programmed
        /// </summary>
        PLCardsProgrammed,

        /// <summary>
        /// Pre-Lock index set
        /// </summary>
        PlIndexSet,

        /// <summary>
        /// Syslog restore was not successfull
        /// </summary>
        FailedRestoreSysloglist,

        /// <summary>
        /// Battery Management was reset via green button or RFID Config Card
        /// </summary>
        BatteryMgtReset,

        /// <summary>
        /// Battery Management enable until was permanen set (Should never happen)
        /// </summary>
        BatteryMgtPermanent,

        /// <summary>
        /// Activation key was pressed and RFID types are changed from into RFID_ALL
        /// </summary>
        ActivationSWPressed,

        /// <summary>
        /// Configfile applied via config configfile
        /// </summary>
        ConfigCardApplied,

        /// <summary>
        /// License key applied
        /// </summary>
        LicenseApplied,

        /// <summary>
        /// Battery Management enable until was permanent set via RFID Config Card
        /// </summary>
        BatteryMgtPermanentCC,

        /// <summary>
        /// Battery Management was reset via RFID Config Card
        /// </summary>
        BatteryMgtResetCC,

        /// <summary>
        /// RFID Antenna was adjustet via RFID Config Card
        /// </summary>
        AntennaAdjust,

        /// <summary>
        /// Configuration was reset to factory defaults via RFID Config Card
        /// </summary>
        ConfigResetFactory,

        /// <summary>
        /// Configuration was reset to master or default via RFID Config Card and Admin sequence
        /// </summary>
        ConfigResetDefault,

        /// <summary>
        /// Unknown booking code
        /// </summary>
        Unknown
    }

    /// <summary>
    /// Error log codes numbered implicitly from 0. Reordering changes how received codes decode.
    /// </summary>
    public enum BookingCodesError
    {
        /// <summary>
        /// Surpress logs
        /// </summary>
        NoError,

        /// <summary>
        /// Mechanical activtion counter not incremented
        /// </summary>
        CounterIncrementActivation,

        /// <summary>
        /// Mechanical lock counter not incremented
        /// </summary>
        CounterIncrementLocking,

        /// <summary>
        /// Lock Motor timeout
        /// </summary>
        MotorTimeoutLock,

        /// <summary>
        /// Release Motor timeout
        /// </summary>
        MotorTimeoutRelease,

        /// <summary>
        /// Beeper is malfunctioning
        /// </summary>
        BeeperProblem,

        /// <summary>
        /// Software takes to long
        /// </summary>
        WatchdogTimeout,

        /// <summary>
        /// neither lock nor release switch switched
        /// </summary>
        SwitchesMalfunctionNoLocking,

        /// <summary>
        /// reset did not actuate any switches
        /// </summary>
        SwitchesMalfunctionTriedToRelease,

        /// <summary>
        /// no valid wakeup source (no valid LE-state for wakeup)
        /// </summary>
        NoValidWkupSource,

        /// <summary>
        /// Booking list was not retrievable on start-up
        /// </summary>
        FailedRestoreBookingList,

        /// <summary>
        /// Sys-log list was not retrievable on start-up
        /// </summary>
        FailedRestoreSysLogList,

        /// <summary>
        /// Error-log list was not retrievable on start-up
        /// </summary>
        FailedRestoreErrorLogList,

        /// <summary>
        /// generated on Boot; no application specific error being thrown!
        /// </summary>
        FactoryReset,

        /// <summary>
        /// RTC was not read successfull on start-up
        /// </summary>
        RtcInvalidAtStartup,

        /// <summary>
        /// Production data was not read successfull on start-up
        /// </summary>
        ProdataInvalidAtstartup,

        /// <summary>
        /// Device configuration was not restoreable on start-up
        /// </summary>
        RestoreDeviceConfigFailed,

        /// <summary>
        /// The water sensor has detected incoming water (this can only happen on boot-up)
        /// </summary>
        ErrorLogWaterSensor,

        /// <summary>
        /// both switches were pressed on startup
        /// </summary>
        SwitchesMailfunctionBothPressed,

        /// <summary>
        /// restoring mastercard serials failed
        /// </summary>
        FailedRestoredMA,

        /// <summary>
        /// software running as USB-Device and flash access is desired; do ANYTHING but this; RESET is recommended
        /// </summary>
        UsbEnteredByServicePIN,

        /// <summary>
        /// this function is not yet implemented; operation has been cancelled
        /// </summary>
        ErrorLogLEFunctionNotImplemented,

        /// <summary>
        /// Emergency supply blocks charging of battery pack
        /// </summary>
        ErrLogEmergencySupplyUsed,

        /// <summary>
        /// The step-up regulator for battery start-up mode did not come up
        /// </summary>
        FailureRegulatorStartupVolatge,

        /// <summary>
        /// unknown error
        /// </summary>
        Unknown
    }

    /// <summary>
    /// Numbered implicitly from 0; the order fixes each value.
    /// </summary>
    public enum BookingCodesHidden
    {
        /// <summary>
        /// Supress logs
        /// </summary>
        Hidden,

        /// <summary>
        /// Log only in error-log
        /// </summary>
        Error,

        /// <summary>
        /// Log only in sys-log
        /// </summary>
        System,

        /// <summary>
        /// Log that messageted could not be delivered in sys and error log
        /// </summary>
        FailedToSend,

        /// <summary>
        /// Unknown booking code
        /// </summary>
        Unknown
    }
}
