/*
 * Wraps one HiddenBooking as a CSV export row. It has per-event columns for number, time and event
 * code, and six integer columns (SLC, HLC, ELC, RFU, RFU2, RFU3) copied straight from the model.
 * These are followed by the lock and device columns shared with the other booking rows. Every
 * getter reads the wrapped booking at access time, so the row always shows its current values. The
 * reader firmware column falls back to the LC_ field and then to null. The BLE columns turn a
 * missing chip or version into fixed texts.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings;
using LORRIVEX.EcoLockConfigurator.Persistence.CustomAttributes;
using LORRIVEX.EcoLockConfigurator.Persistence.CSVConverter;
using System;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.Bookings
{
    public class HiddenBookingViewModel
    {
        /// <summary>
        /// Assigned only in the constructor and read by every getter; a null booking makes each
        /// getter throw when accessed.
        /// </summary>
        private HiddenBooking _booking;

        public HiddenBookingViewModel(HiddenBooking booking)
        {
            _booking = booking;
        }

        [CSVHeader(Name = "Number", BasicData = false)]
        public int Number
        {
            get { return _booking.Number; }
        }

        /// <summary>
        /// The time column goes through CSVDaylightSavingTimeConverter instead of the default
        /// DateTime formatting.
        /// </summary>
        [CSVHeader(Name = "Time", BasicData = false)]
        [CSVTypeConverter(typeof(CSVDaylightSavingTimeConverter))]
        public DateTime DateTime
        {
            get { return _booking.DateTime; }
        }

        /// <summary>
        /// The event column writes the BookingCodesHidden value, whose rendering is left to the CSV
        /// writer.
        /// </summary>
        [CSVHeader(Name = "Event", BasicData = false)]
        public BookingCodesHidden Type
        {
            get { return _booking.Type; }
        }

        /// <summary>
        /// This and the following five columns are written as plain integers with no conversion or
        /// range check.
        /// </summary>
        [CSVHeader(Name = "SLC", BasicData = false)]
        public int SLC
        {
            get { return _booking.SLC; }
        }

        [CSVHeader(Name = "HLC", BasicData = false)]
        public int HLC
        {
            get { return _booking.HLC; }
        }

        [CSVHeader(Name = "ELC", BasicData = false)]
        public int ELC
        {
            get { return _booking.ELC; }
        }

        [CSVHeader(Name = "RFU", BasicData = false)]
        public int RFU
        {
            get { return _booking.RFU; }
        }

        [CSVHeader(Name = "RFU2", BasicData = false)]
        public int RFU2
        {
            get { return _booking.RFU2; }
        }

        [CSVHeader(Name = "RFU3", BasicData = false)]
        public int RFU3
        {
            get { return _booking.RFU3; }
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
                // A version counts only if it has more than 2 characters, so "00" or "" is skipped
                // in favour of LC_ReaderFirmwareVersion. A null in either field throws on .Length.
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
                        // When both fields are too short the column gets null, not the "Unknown"
                        // text used by the access booking row.
                        return null;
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
                // Only null becomes "NO BLE"; an empty version string is exported as empty.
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
                // Case-sensitive match on the BLEChip property. "SILABS" exports the stored
                // bootloader version, "QUINTIC" a fixed "No Bootloader", and any other value, null
                // included, "NO BLE".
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
