/*
 * Holds one booking entry (number, code, time, locker and card data) together with the name, type,
 * serial number, mode and version data of the lock it came from. Every member is settable and
 * there is no logic.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel
{
    public class LockBooking
    {
        public int BookingNumber { get; set; }
        public BookingCode Type { get; set; }
        public DateTime Time { get; set; }
        public int LockerNumber { get; set; }
        public string CardId { get; set; }
        public CardType CardType { get; set; }
        public int CardTypeId { get; set; }
        public RFIDStandard RfidStandard { get; set; }
        public string AdditionalData { get; set; }
        public string LockName { get; set; }
        public int LockType { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceBootLoaderVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string ReaderFirmwareVersion { get; set; }
        public string? LC_ReaderFirmwareVersion { get; set; }
        public string HardwareVersion { get; set; }
        public string Mode { get; set; }
        public string? BLEFirmwareVersion { get; set; }
        public string? BLEBootLoaderVersion { get; set; }
        public string? BLEChip { get; set; }
        /// <summary>
        /// All members keep their defaults: numbers 0 and strings null.
        /// </summary>
        public LockBooking()
        {

        }
    }
}
