/*
 * Sixteen-bit NTG command codes, grouped by high byte: 0x00xx to 0x03xx cover security and
 * production data, 0x04xx tests, 0x05xx configuration, 0x07xx debugging, 0x08xx status, 0x35xx
 * firmware update, 0x42xx standalone storage, and so on. Casting a received ushort that is not
 * listed gives an unnamed value, since C# enums accept any value of their underlying type.
 */
using System;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands
{
    /// <summary>
    /// see eclo_105__API_reference_EcoLock.pdf p36
    /// </summary>
    public enum NTGCommandCodes : UInt16
    {
        //Security Commands
        SetProductionData = 0x0000,
        GetProductionData = 0x0001,
        SetDeviceDateTime = 0x0003,
        GetDeviceDateTime = 0x0004,
        SetInventory = 0x0102,
        SetAddressWithSerialNumber = 0x0200,
        SetAuthorizationA = 0x0301,
        SetAuthorizationB = 0x0302,

        // Test Commands
        StartTestMode = 0x0400,
        TestFIUInterface = 0x0401,
        TestPorts = 0x0402,
        TestKeys = 0x0403,
        TestCardReading = 0x0404,

        GetConfigurationInformation = 0x0500,
        GetConfigurationParameter = 0x0501,
        SetConfigurationParameter = 0x0502,
        ReadDongleConfiguration = 0x0503,
        SetDongleConfig = 0x0504,
        StartConfiguration = 0x0510,
        StopConfiguration = 0x0513,
        /// <summary>
        /// Extended variants sit 0x20 above the base commands: 0x0500 + 0x20 = 0x0520, 0x0501 maps
        /// to 0x0521 and 0x0502 maps to 0x0522.
        /// </summary>
        GetConfigurationInformationExtended = 0x0520,
        GetConfigurationParameterExtended = 0x0521,
        SetConfigurationParameterExtended = 0x0522,
        ReadGroupTextsExtended = 0x0523,
        GetDisplayText = 0x0524,
        SetDisplayText = 0x0525,
        /// <summary>
        /// These follow the same offset: 0x0510 + 0x20 = 0x0530 and 0x0513 + 0x20 = 0x0533.
        /// </summary>
        StartConfigurationExtended = 0x0530,
        StartDisplayText = 0x0531,
        StopConfigurationExtended = 0x0533,
        StopDisplayText = 0x0534,
        SendFontInfo = 0x0536,
        GetFontInfo = 0x0537,
        SetSpecialDays = 0x0540,
        TestConnection = 0x0600,

        // Cmd for debugging only
        StartBootloader = 0x0700,
        ResetDevice = 0x0701,
        LoadDefaultConfigurationParameters = 0x0702,
        InitializeCylinder = 0x0703,
        StopCommunication = 0x0704,

        // Status functions
        GetDeviceInformation = 0x0800,
        GetBaptismInformation = 0x0801,
        DeleteBaptismInformation = 0x0802,
        GetApplicationFwVersion = 0x0805,
        GetLegicVersion = 0x0806,
        GetBatteryState = 0x0807,
        GetSerialNumber = 0x0808,
        ReadEEProm = 0x0812,

        // Bootloader
        StartBootloaderNoFirmware = 0x0900,
        ExitBootloader = 0x0901,
        LoadSideLockFirmware = 0x0906,

        /// <summary>
        /// Alone in the 0x0Axx range, separate from the bootloader group above.
        /// </summary>
        ChangeProtocoll = 0x0A01,
        // FIU commands
        InitializeFIU = 0x1000,
        LoadFIUTemplate = 0x1001,
        VerifyFIU = 0x1002,

        // Card serivces
        ReadCard = 0x2000,
        WriteCard = 0x2100,

        // RFID specific commands
        StartLEGICDirectMode = 0x2200,
        ExecuteLEGICDirectCommand = 0x2201,
        StopLEGICDirectMode = 0x2202,

        // Booking services
        GetBookings = 0x3000,
        GetBookingsPostbox = 0x3001,

        // Status
        GetStatus = 0x3200,

        // HID Signaling
        SetSignalization = 0x3300,

        // Secret service handling
        DeactivateSpecialKeys = 0x3400,

        // Firmware Update
        ReadDeviceInformation = 0x3500,
        IsUpdateAllowed = 0x3501,
        GetReaderInfo = 0x3502,
        StartGenerateBackup = 0x3510,
        GetBackupData = 0x3511,
        UpdateStart = 0x3520,
        UpdateEnd = 0x3521,
        ExecuteFile = 0x3522,
        ExecuteFileStatus = 0x3523,
        DeleteFile = 0x3524,
        StartFileWrite = 0x3525,
        WriteFileData = 0x3526,
        EndFileWrite = 0x3527,
        FileUpdateNeeded = 0x3528,
        FileUpdateNeededStatus = 0x3529,
        /// <summary>
        /// The hexadecimal sequence continues past 0x3529 into 0x352A to 0x352C.
        /// </summary>
        StartReaderUpdate = 0x352A,
        DoReaderUpdate = 0x352B,
        StopReaderUpdate = 0x352C,
        RestoreBackupStart = 0x3540,
        RestoreBackupStartFinished = 0x3541,
        RestoreBackupData = 0x3542,
        UserCancel = 0x3580,

        // Person status change services
        GetPersonStatus = 0x4000,
        ChangePersonStatus = 0x4001,
        PersonStatusChanged = 0x4002,

        // Online booking
        Pt_BookingRequest = 0x4100,
        Pt_VerifyResult = 0x4101,
        Pt_Booking = 0x4110,
        Pt_BalanacesRequest = 0x4111,

        // FIU Online
        Pt_FIUEnrollment = 0x4120,
        Pt_FIUUpdate = 0x4121,
        Pt_FIURequest = 0x4122,
        Pt_FIUClearDB = 0x4123,
        Pt_FIUDeletePerson = 0x4124,

        // Standalone Commands
        AddBlacklistEntry = 0x4200,
        LoadPerson = 0x4201,
        DeletePerson = 0x4202,
        DeleteAllPerson = 0x4203,
        DeleteBlackList = 0x4204,
        DeleteStandaloneMemory = 0x4205,

        LoadAddresslist = 0x4206,
        DeleteAddresslist = 0x4207,
        GetConfigurationResults = 0x4208,
        GetFWUpdateResults = 0x4209,
        GetConfigurationFileExists = 0x420A,
        GetConfigurationFileData = 0x420B,
        GetStandaloneAddresslist = 0x420C,
        GetStandaloneFWUpdateData = 0x420D,

        // Iteration handling
        GetIterationInfoList = 0x420E,

        // NetLockController
        StandaloneNetLockController_GetBookings = 0x7205,
        StandaloneNetLockController_GetBookingsCount = 0x7206,

        // Locker Config
        ConfigureLockerNumber = 0xAABB,
        ModifyLockerPermissions = 0xABBA,
        ReadLockerPermissions = 0xBABA,

        /// <summary>
        /// 0xFFFF is 65535, the largest UInt16, and no other member uses it.
        /// </summary>
        NotSet = 0xFFFF
    }
}
