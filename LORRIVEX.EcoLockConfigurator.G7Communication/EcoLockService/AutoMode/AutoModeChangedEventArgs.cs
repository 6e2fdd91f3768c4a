/*
 * Builds the status snapshot that auto mode sends with an event: the lock's number, identity and
 * version strings, and the three update-skip flags. One constructor fills it from an EcoLock and
 * an UpdateResult, either of which may be null. The other merges an older snapshot with a newer
 * one, so values learned in an earlier event carry over when a later event lacks them. Properties
 * are set only inside the constructors.
 */
using System;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode
{
    public class AutoModeChangedEventArgs : EventArgs
    {
        public AutoModeChangedEventArgs(Status status, EcoLock ? ecoLock, UpdateResult currentUpdateResult)
        {
            if(ecoLock != null)
            {
                LockNumber = ecoLock.LockerNumber;
            }
            else
            {
                // int.MinValue marks "no lock". The merge constructor takes a lock number from the
                // newer snapshot only when it is above zero, so this value always falls back to
                // the older one.
                LockNumber = int.MinValue;
            }
            
            Status = status;
            SerialNumber = ecoLock?.SerialNumber;
            FwVersion = ecoLock?.FirmwareVersion;
            BLE_FW = ecoLock?.BLE_FW;
            ReaderFwVersion = ecoLock?.ReaderFirmwareVersion;
            LC_ReaderFwVersion = ecoLock?.ReaderChip;
            BootloaderVersion = ecoLock?.DeviceBootLoaderVersion;
            BLE_BL = ecoLock?.BLE_BL;
            // A present lock gets its numeric type turned into a description by the converter. A
            // null lock leaves the type null, which the merge constructor treats as "unknown".
            LockType = ecoLock != null ? EcoLockTypeConverter.GetDescriptionFromInt(ecoLock.LockType) : ecoLock != null ? ecoLock.LockType.ToString() : null;
            HardwareVersion = ecoLock?.HardwareVersion;
            // BLEChipType is kept as the text of whatever value the lock holds, not as a
            // description.
            BLEChipType = ecoLock != null ? ecoLock.BLEChipType.ToString() : null;

            // With no update result, all three skip flags keep their default of false.
            if (currentUpdateResult != null)
            {
                FwUpdateSkipped = currentUpdateResult.FwUpdateSkipped;
                BleUpdateSkipped = currentUpdateResult.BleUpdateSkipped;
                ReaderUpdateSkipped = currentUpdateResult.ReaderUpdateSkipped;
            }
        }
        
        private AutoModeChangedEventArgs()
        {
        }
        
        public Status Status { get; private set; }
        
        public string? SerialNumber { get; private set; }
        
        public string ? FwVersion { get; private set; }
        
        public string ? BLE_FW { get; private set; }
        
        public string ? ReaderFwVersion { get; private set; }
        
        public string ? LC_ReaderFwVersion { get; private set; }
        
        public string ? BootloaderVersion { get; private set; }
        
        public string ? BLE_BL { get; private set; }
        
        public string ? LockType { get; private set; }
        
        public string ? HardwareVersion { get; private set; }
        
        public string ? BLEChipType { get; private set; }
        
        public bool FwUpdateSkipped { get; private set; }
        
        public int LockNumber { get; private set; }
        
        public bool BleUpdateSkipped{ get; private set; }
        
        public bool ReaderUpdateSkipped { get; private set; }

        /// <summary>
        /// Merges two snapshots: non-null values in updateArgs win and missing ones fall back to
        /// oldArgs. updateArgs must not be null, because Status and the skip flags are read from it
        /// directly.
        /// </summary>
        public AutoModeChangedEventArgs(AutoModeChangedEventArgs oldArgs, AutoModeChangedEventArgs updateArgs)
        {
            Status = updateArgs.Status;
            // Each string uses ?? for its fallback. For example, a newer FwVersion of null and an
            // older one of "1.2" gives "1.2". An empty string is not null, so it wins over an
            // older value.
            SerialNumber = updateArgs?.SerialNumber ?? oldArgs?.SerialNumber;
            FwVersion = updateArgs?.FwVersion ?? oldArgs?.FwVersion;
            BLE_FW = updateArgs?.BLE_FW ?? oldArgs?.BLE_FW;
            LockType = updateArgs?.LockType ?? oldArgs?.LockType;
            HardwareVersion = updateArgs?.HardwareVersion ?? oldArgs?.HardwareVersion;
            BLEChipType = updateArgs?.BLEChipType ?? oldArgs?.BLEChipType;
            ReaderFwVersion = updateArgs?.ReaderFwVersion ?? oldArgs?.ReaderFwVersion;
            LC_ReaderFwVersion = updateArgs?.LC_ReaderFwVersion ?? oldArgs?.LC_ReaderFwVersion;
            BootloaderVersion = updateArgs?.BootloaderVersion ?? oldArgs?.BootloaderVersion;
            BLE_BL = updateArgs?.BLE_BL ?? oldArgs?.BLE_BL;

            // For example, a newer number of 5 wins, while 0 or int.MinValue falls back to the
            // older number.
            if (updateArgs != null && updateArgs.LockNumber > 0)
            {
                LockNumber = updateArgs.LockNumber;
            }
            else
            {
                // oldArgs must not be null when updateArgs has no positive lock number.
                LockNumber = oldArgs.LockNumber;
            }

            // The skip flags always come from updateArgs, so the newest run decides them.
            FwUpdateSkipped = updateArgs.FwUpdateSkipped;
            BleUpdateSkipped = updateArgs.BleUpdateSkipped;
            ReaderUpdateSkipped = updateArgs.ReaderUpdateSkipped;
        }
    }
}
