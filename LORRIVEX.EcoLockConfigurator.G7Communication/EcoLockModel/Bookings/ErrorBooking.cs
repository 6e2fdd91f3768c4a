/*
 * Holds one error log entry as CommandModelMapper builds it: the entry's own fields come from the
 * reply, and the lock fields are copied from the connected lock when the log is read.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings
{
    /// <summary>
    /// One entry of the lock's error log together with the lock and reader versions at reading.
    /// </summary>
    public class ErrorBooking
    {
        public int LockerNumber { get; set; }
        public int Number { get; set; }
        public DateTime DateTime { get; set; }
        /// <summary>
        /// A code the enum does not define is stored as Unknown.
        /// </summary>
        public BookingCodesError Type { get; set; }
        public int SysLogCodeRepetitions { get; set; }
        public string LockName { get; set; }
        public int LockType { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceBootLoaderVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string HardwareVersion { get; set; }
        public string ReaderFirmwareVersion { get; set; }
        /// <summary>
        /// Filled with the reader chip name, Mifare or Legic.
        /// </summary>
        public string? LC_ReaderFirmwareVersion { get; set; }
        public string Mode { get; set; }
        public string? BLEChip { get; set; }
        public string? BLEBootLoaderVersion { get; set; }
        public string? BLEFirmwareVersion { get; set; }
    }
}
