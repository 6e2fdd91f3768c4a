/*
 * Describes one connected lock: identity, production and version data, update capability flags,
 * status and an optional LockConfiguration. LockerNumber and Mode are not stored but read from the
 * configuration each time, using the group and item ids from SpecialProperties.
 * IsLockInDeliveryCondition checks the configured site key against the default key. Equality and
 * hash use only name, serial number and production year and week.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using static LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration.SpecialProperties;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel
{
    public class EcoLock
    {
        public string? LockName { get; set; }
        public string? SerialNumber { get; set; }
        public string? FirmwareVersion { get; set; }
        /// <summary>
        /// own version out of BOOT9
        /// </summary>
        public string? DeviceBootLoaderVersion { get; set; }
        public string? HardwareVersion { get; set; }
        public int ProductionYear { get; set; }
        public int ProductionWeek { get; set; }
        public ulong HardwareUidNum { get; set; }
        public int LockType { get; set; }
        public DateTime DateTime { get; set; }

        public string? BLEFirmwareVersion { get; set; }
        public string? ReaderFirmwareVersion { get; set; }

        public string? ReaderChip { get; set; }
        public EcoLockStatus LockStatus { get; set; }
        public LockConfiguration? Configuration { get; set; }
        public bool ReaderUpdatePossible { get; set; }
        public bool HIDSEUpdatePossible { get; set; }
        public bool BleUpdatePossible { get; set; }
        public BLEChipType BLEChipType { get; set; }
        public bool BLEBootLoaderUpdatePossible { get; set; }

        /// <summary>
        /// BLE FW version only out of bootloader
        /// </summary>
        public string? BLE_FW { get; set; }
        /// <summary>
        /// BLE TypeID only out of bootloader
        /// </summary>
        public int BLE_TypeID { get; set; }
        /// <summary>
        /// BLE MAC only out of bootloader
        /// </summary>
        public string? BLE_MAC { get; set; }

        /// <summary>
        /// BLE BL version only out of bootloader
        /// </summary>
        public string? BLE_BL { get; set; }

        public string? OKSE_FW { get; set; }
        public int OKSE_CPUTYPE { get; set; }

        /// <summary>
        /// Returns int.MinValue when there is no configuration or the locker number item is
        /// missing; otherwise the stored value is converted to int at run time.
        /// </summary>
        public int LockerNumber
        {
            get
            {
                var item = Configuration?.GetItem(GetLockNumberGroupId, GetLockNumberItemId);
                if (item == null)
                    return int.MinValue;

                return (int)item.Value;

            }
        }

        /// <summary>
        /// Returns an empty string when there is no configuration or no operation mode item.
        /// </summary>
        public string? Mode
        {
            get
            {
                if (Configuration == null)
                    return "";
                // Example: a Value of 1 with PossibleValues ["A", "B"] gives "B".
                var item = Configuration.GetItem(GetOperationModeGroupId, GetOperationModeItemId);
                if (item == null)
                    return "";
                // The stored value is used as an index into PossibleValues.
                return item.PossibleValues[item.Value];
            }
        }

        /// <summary>
        /// Only the status is set; every other member keeps its default until filled in later.
        /// </summary>
        public EcoLock(EcoLockStatus status)
        {
            LockStatus = status;
        }


        /// <summary>
        /// False in bootloader status or without a configuration. True when the site key item is
        /// absent or its value equals SpecialProperties.DefaultSiteKey.
        /// </summary>
        public bool IsLockInDeliveryCondition()
        {
            if (LockStatus == EcoLockStatus.Bootloader)
                return false;

            if (Configuration is null)
                return false;

            var siteKeyItem = Configuration.GetItem(SpecialProperties.SiteKeyGroupId, SpecialProperties.SiteKeyItemID);
            if (siteKeyItem is null)
                return true;

            return siteKeyItem.Value == SpecialProperties.DefaultSiteKey;
        }

        /// <summary>
        /// Status, versions and configuration are ignored, so two reads of one lock compare equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is not EcoLock) return false;

            var comparable = obj as EcoLock;
            return LockName == comparable.LockName &&
                    SerialNumber == comparable.SerialNumber &&
                    ProductionYear == comparable.ProductionYear &&
                    ProductionWeek == comparable.ProductionWeek;
        }

        /// <summary>
        /// Combines the same four fields Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(LockName, SerialNumber, ProductionYear, ProductionWeek);
        }
    }
}
