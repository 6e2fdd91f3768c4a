/*
 * Wraps one LockBooking as a read-only row for CSV export. Each public property reads a field of
 * the wrapped booking at the moment it is read, and its CSVHeader attribute gives the column
 * title. BasicData = false marks per-event columns and true marks the lock and device columns.
 * Most getters pass values through unchanged. The card id, card type, reader firmware and BLE
 * columns are derived, with fallbacks for missing or unknown data so that every row still yields a
 * value.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.Persistence.CustomAttributes;
using LORRIVEX.EcoLockConfigurator.Persistence.CSVConverter;
using System;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings;
using LORRIVEX.EcoLockConfigurator.Utils;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.Bookings
{
    public class BookingViewModel
    {
        /// <summary>
        /// Set once in the constructor and read by every getter, so later changes to the booking
        /// object show up in the next export. No null check is made, so a null booking makes every
        /// getter throw when it is read.
        /// </summary>
        private readonly LockBooking _booking;

        public BookingViewModel(LockBooking booking)
        {
            _booking = booking;
        }

        [CSVHeader(Name = "Lock Nr.", BasicData = false)]
        public int LockerNumber
        {
            get { return _booking.LockerNumber; }
        }

        [CSVHeader(Name = "Number", BasicData = false)]
        public int BookingNumber
        {
            get { return _booking.BookingNumber; }
        }

        /// <summary>
        /// The time column goes through CSVDaylightSavingTimeConverter instead of the default
        /// DateTime formatting.
        /// </summary>
        [CSVHeader(Name = "Time", BasicData = false)]
        [CSVTypeConverter(typeof(CSVDaylightSavingTimeConverter))]
        public DateTime Time
        {
            get { return _booking.Time; }
        }

        [CSVHeader(Name = "Event", BasicData = false)]
        public BookingCode Type
        {
            get { return _booking.Type; }
        }

        /// <summary>
        /// This column and CardIdMSB both come from the same CardId string. This one is rendered by
        /// HexToUint64StringConverter, while the next one is reordered as hex.
        /// </summary>
        [CSVHeader(Name = "Data Carrier Number - DEZ", BasicData = false)]
        [CSVTypeConverter(typeof(HexToUint64StringConverter))]
        public string CardId
        {
            get { return _booking.CardId; }
        }

        [CSVHeader(Name = "Data Carrier Number - HEX", BasicData = false)]
        public string CardIdMSB
        {
            get 
            {
                // Any exception from the byte-order conversion is caught, so one unreadable card
                // id does not abort the whole export. That row gets "0" in this column instead.
                try
                {
                    return UtilsBinaryConverter.LSBHexStringToMSBHexString(_booking.CardId);
                }
                catch 
                {
                    return "0";
                }
            }
        }

        [CSVHeader(Name = "Card Type", BasicData = false)]
        public string CardType
        {
            get 
            {
                // Known card types print their enum name. Default also appends the raw CardTypeId,
                // so an id of 7 gives "Default (7)", and distinct unmapped ids stay
                // distinguishable.
                if (_booking.CardType != G7Communication.EcoLockModel.Bookings.CardType.Default)
                {
                    return _booking.CardType.ToString();
                }

                return $"{G7Communication.EcoLockModel.Bookings.CardType.Default} ({_booking.CardTypeId})";
            }
        }

        [CSVHeader(Name = "RFID Standard", BasicData = false)]
        public RFIDStandard RfidStandard
        {
            get { return _booking.RfidStandard; }
        }

        [CSVHeader(Name = "Flag", BasicData = false)]
        public string AdditionalData
        {
            get { return _booking.AdditionalData; }
        }

        [CSVHeader(Name = "LockName", BasicData = true)]
        public string LockName
        {
            get { return _booking.LockName; }
        }

        [CSVHeader(Name = "LockType", BasicData = true)]
        public int LockType
        {
            get { return _booking.LockType; }
        }

        [CSVHeader(Name = "SerialNumber", BasicData = true)]
        public string SerialNumber
        {
            get { return _booking.SerialNumber; }
        }

        [CSVHeader(Name = "DeviceBootLoaderVersion", BasicData = true)]
        public string DeviceBootLoaderVersion
        {
            get { return _booking.DeviceBootLoaderVersion; }
        }

        [CSVHeader(Name = "FirmwareVersion", BasicData = true)]
        public string FirmwareVersion
        {
            get { return _booking.FirmwareVersion; }
        }

        [CSVHeader(Name = "HardwareVersion", BasicData = true)]
        public string HardwareVersion
        {
            get { return _booking.HardwareVersion; }
        }

        [CSVHeader(Name = "ReaderFirmwareVersion", BasicData = true)]
        public string ReaderFirmwareVersion
        {
            get 
            {
                // A value must be longer than 2 characters to count. For example,
                // ReaderFirmwareVersion "00" with LC_ReaderFirmwareVersion "1.4.2" yields "1.4.2",
                // and two short values yield "Unknown". A null in either field throws here because
                // .Length is read directly.
                if (_booking.ReaderFirmwareVersion.Length > 2)
                {
                    return _booking.ReaderFirmwareVersion;
                }
                else
                {
                    if (_booking.LC_ReaderFirmwareVersion.Length > 2)
                    {
                        return _booking.LC_ReaderFirmwareVersion;
                    }
                    else
                    {
                        return "Unknown";
                    }
                }
            }
        }

        [CSVHeader(Name = "Mode", BasicData = true)]
        public string Mode
        {
            get { return _booking.Mode; }
        }

        [CSVHeader(Name = "BLEChip", BasicData = true)]
        public string BLEChip
        {
            get { return _booking.BLEChip; }
        }

        [CSVHeader(Name = "BLEFirmwareVersion", BasicData = true)]
        public string BLEFirmwareVersion
        {
            get 
            {
                // Only null maps to "NO BLE"; an empty string is passed through unchanged.
                if (_booking.BLEFirmwareVersion == null)
                {
                    return "NO BLE";
                }
                else
                {
                    return _booking.BLEFirmwareVersion;
                }

            }
        }

        [CSVHeader(Name = "BLEBootLoaderVersion", BasicData = true)]
        public string BLEBootLoaderVersion
        {
            get 
            {
                // Reads the BLEChip property and compares it case-sensitively, so "silabs" or an
                // unlisted chip falls through to "NO BLE". Only "SILABS" returns the stored
                // bootloader version.
                if (BLEChip == "SILABS")
                {
                    return _booking.BLEBootLoaderVersion;
                }
                else if (BLEChip == "QUINTIC")
                {
                    return "No Bootloader";
                }
                else
                {
                    return "NO BLE";
                }
            }
        }
    }
}
