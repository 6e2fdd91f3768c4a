/*
 * Turns one auto mode status event into a history row; each property's attribute names its CSV
 * column. Most values are read from the stored event arguments on each access. The firmware
 * version columns add a note when an update was skipped. The reader version falls back to a second
 * source when the first is missing or too short.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode;
using LORRIVEX.EcoLockConfigurator.Persistence.CustomAttributes;
using System;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.AutoMode
{
    public class HistoryViewModel
    {
        private AutoModeChangedEventArgs _statusArgs;

        /// <summary>
        /// Time and TimeNeeded are set by the caller; all other columns come from the event
        /// arguments.
        /// </summary>
        [CSVHeaderAttribute(Name = "Starting Time")]
        public DateTime Time { get; set; }

        [CSVHeaderAttribute(Name = "Time elapsed")]
        public string TimeNeeded { get; set; }


        [CSVHeaderAttribute(Name = "Status")]
        public Status Status => _statusArgs.Status;


        [CSVHeaderAttribute(Name = "LockerNumber")]
        public string LockNumber
        {
            get
            {
                // A lock number of zero or below gives "?".
                if (_statusArgs.LockNumber > 0)
                {
                    return _statusArgs.LockNumber.ToString();
                }

                return "?";
            }
        }


        [CSVHeaderAttribute(Name = "SerialNumber")]
        public string SerialNumber => _statusArgs.SerialNumber;



        [CSVHeaderAttribute(Name = "FwVersion")]
        public string FwVersion
        {

            get
            {
                var result = _statusArgs.FwVersion;
                // For example, "2.1.0" with a skipped update becomes "2.1.0, skipped / was already
                // installed". A null version then gives the note alone.
                if (_statusArgs.FwUpdateSkipped)
                {
                    result = result + ", skipped / was already installed";
                }

                return result;
            }
        }

        [CSVHeaderAttribute(Name = "BleFwVersion")]
        public string BleFwVersion
        {
            get
            {
                var result = _statusArgs.BLE_FW;
                if (_statusArgs.BleUpdateSkipped)
                {
                    result = result + ", skipped / was already installed";
                }

                return result;
            }
        }

        [CSVHeaderAttribute(Name = "ReaderFwVersion")]
        public string ReaderFwVersion
        {
            get
            {
                var result = _statusArgs.ReaderFwVersion;
                if (_statusArgs.ReaderUpdateSkipped)
                {
                    result = result + ", skipped / was already installed";
                }

                // if read data is null or empty return last lockcontrol reader firmware version
                if(_statusArgs.ReaderFwVersion == null || _statusArgs.ReaderFwVersion.Length <= 2)
                {
                    var fallbackResult = _statusArgs.LC_ReaderFwVersion;
                    if (_statusArgs.ReaderUpdateSkipped)
                    {
                        fallbackResult = fallbackResult + ", skipped / was already installed";
                    }

                   // The length test comes after the note is added. With a skipped update, even a
                   // null LC_ReaderFwVersion returns the note alone. Without a skipped update, a
                   // null value or one of up to two characters gives "Unknown".
                   return fallbackResult != null && fallbackResult.Length > 2
                    ? fallbackResult
                    : "Unknown";
                }
               
                return result;
            }
        }

        [CSVHeaderAttribute(Name = "Lock Type")]
        public string LockType => _statusArgs.LockType;

        [CSVHeaderAttribute(Name = "HardwareVersion")]
        public string HardwareVersion => _statusArgs.HardwareVersion;

        [CSVHeaderAttribute(Name = "BLE Type")]
        public string BLEChipType => _statusArgs.BLEChipType;

        [CSVHeaderAttribute(Name = "DeviceBootloaderVersion")]
        public string BootloaderVersion => _statusArgs.BootloaderVersion;

        [CSVHeaderAttribute(Name = "BLEBootloaderVersion")]
        public string BLE_BL => _statusArgs.BLE_BL;

        /// <summary>
        /// Stores the arguments; the columns read from them on each access.
        /// </summary>
        public HistoryViewModel(AutoModeChangedEventArgs args)
        {
            _statusArgs = args;
        }
    }
}
