/*
 * Converts device command responses into the EcoLock model objects, and converts edited
 * configurations back into write requests. Lock identity and firmware fields come from a device
 * info response; configuration groups and items come from a pair of responses. Booking responses
 * of four kinds become lists of bookings, and each booking carries a copy of the current lock's
 * metadata, so the lock from GetLockFromDeviceInfo should be read before any booking is mapped.
 * Two further methods compare configurations: one builds write requests for changed writable
 * items, and the other reports writable items whose values differ from an applied configuration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.WriteConfiguration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.ReadConfiguration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.ReadConfiguration;
using static LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.ReadConfiguration.ConfigurationResponse;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.Bookings;
using static LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.ReadConfiguration.ConfigurationGroupResponse;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService
{
    /// <summary>
    /// Class intended to map command responses to G7 business model.
    /// </summary>
    public static class CommandModelMapper
    {
        /// <summary>
        /// Creates EcoLock model out of command response.
        /// </summary>
        /// <param name="response">Command response.</param>
        /// <returns>EcoLock model.</returns>
        public static EcoLock GetLockFromDeviceInfo(DeviceInfoResponse response)
        {
            // Reader firmware falls back to LC_FW when ReaderFW is null, and ReaderChip is chosen
            // by the same test: a non-null ReaderFW gives "Mifare", otherwise "Legic". BLE_BL
            // falls back to LC_BL in the same way. LockStatus is set both by the constructor
            // argument and by the initializer, and both use Normal.
            var resultLock = new EcoLock(EcoLockStatus.Normal)
            {
                DeviceBootLoaderVersion = response.BL,
                FirmwareVersion = response.FW,
                HardwareUidNum = response.HWUID,
                HardwareVersion = response.HW,
                LockName = response.LockName,
                ProductionWeek = response.PD_WEEK,
                ProductionYear = response.PD_YEAR,
                SerialNumber = response.SerialNumber,
                BLEFirmwareVersion = response.FW_BLE,
                ReaderFirmwareVersion = response.ReaderFW != null ? response.ReaderFW : response.LC_FW,
                ReaderChip = response.ReaderFW != null ? "Mifare" : "Legic",
                LockType = response.LockType,
                LockStatus = EcoLockStatus.Normal,
                BLE_TypeID = response.BLE_TypeID,
                BLE_FW = response.BLE_FW,
                BLE_BL = response.BLE_BL != null ? response.BLE_BL : response.LC_BL,
                OKSE_CPUTYPE = response.OKSE_CPUTYPE,
                OKSE_FW = response.OKSE_FW,
            };

            // A BLE update is offered when either BLE firmware string is non-empty. For example,
            // FW_BLE empty and BLE_FW "1.2" still gives true.
            resultLock.BleUpdatePossible = !string.IsNullOrEmpty(response.FW_BLE) || !string.IsNullOrEmpty(response.BLE_FW);
            // Both the CPU type, as text, and OKSE_FW must be non-empty for this flag to be true.
            resultLock.HIDSEUpdatePossible = !string.IsNullOrEmpty(response.OKSE_CPUTYPE.ToString()) && !string.IsNullOrEmpty(response.OKSE_FW);


            // Maps the numeric chip id onto BLEChipType; any id that matches no case, such as an
            // unknown newer chip, ends as None.
            switch (response.BLE_TypeID)
            {
                // Id 0 is resolved from the firmware strings instead. Example: BLE_TypeID 0 with
                // FW_BLE "3.1" gives Quintic, and BLE_TypeID 0 with both strings empty gives None.
                case 0: // If old firmware version don't allow to get BLE_TypeID
                    if (!string.IsNullOrEmpty(response.FW_BLE) || !string.IsNullOrEmpty(response.BLE_FW))
                    {
                        resultLock.BLEChipType = BLEChipType.Quintic;
                    }
                    else
                    {
                        resultLock.BLEChipType = BLEChipType.None;
                    }
                    break;
                case (int)BLEChipType.Quintic:
                    resultLock.BLEChipType = BLEChipType.Quintic;
                    break;
                case (int)BLEChipType.NRF52:
                    resultLock.BLEChipType = BLEChipType.NRF52;
                    break;
                case (int)BLEChipType.Silabs:
                    resultLock.BLEChipType = BLEChipType.Silabs;
                    break;
                case (int)BLEChipType.STM32WB:
                    resultLock.BLEChipType = BLEChipType.STM32WB;
                    break;
                default:
                    resultLock.BLEChipType = BLEChipType.None;
                    break;
            }

            // A BLE bootloader update is allowed only for the Silabs chip; every other chip type,
            // None included, gives false.
            resultLock.BLEBootLoaderUpdatePossible = resultLock.BLEChipType == BLEChipType.Silabs;

            return resultLock;
        }

        /// <summary>
        /// Creates deck of personal cards out of command response.
        /// </summary>
        /// <param name="response">Command response.</param>
        /// <returns>Personal cards deck.</returns>
        public static PersonalLockerCardsDeck GetPersonalLockerCardDatasFromResponse(PersonalLockerCardResponse response)
        {
            // Each card entry is wrapped in a PersonalLockerCard and passed to the deck in the
            // order the response lists them; an empty cardData gives an empty deck.
            PersonalLockerCardsDeck deck = new PersonalLockerCardsDeck();

            foreach (PersonalLockerCardResponse.CardEntry cardEntry in response.cardData)
            {
                PersonalLockerCard newCard = new PersonalLockerCard(cardEntry);

                deck.ListCards(newCard);
            }

            return deck;
        }

        /// <summary>
        /// Creates lock configuration out of command response.
        /// </summary>
        /// <param name="configGroupResponse">Configuration group command response.</param>
        /// <param name="configResponse">Configuration command response.</param>
        /// <param name="lockType">Lock type.</param>
        /// <returns>Lock configuration.</returns>
        public static LockConfiguration GetConfigurationFromResponse(ConfigurationGroupResponse configGroupResponse, ConfigurationResponse configResponse, int lockType)
        {
            // Every group from the group response is registered first, before any item is added.
            LockConfiguration config = new LockConfiguration(lockType);

            foreach (ConfigGroup configGroup in configGroupResponse.ConfigurationGroups)
            {
                config.AddGroup(configGroup.GroupId, configGroup.name);
            }

            foreach (ConfigurationEntry configItem in configResponse.configuration)
            {
                // Copies each entry's fields one to one, and the entry's Values list becomes
                // PossibleValues.
                Property property = new Property()
                {
                    GroupId = configItem.GroupId,
                    ItemId = configItem.ItemId,
                    Name = configItem.Name,
                    Value = configItem.Value,
                    ReadOnly = configItem.ReadOnly,
                    PossibleValues = configItem.Values,
                    DefaultValue = configItem.DefaultValue,
                    MaxValue = configItem.MaxValue,
                    MinValue = configItem.MinValue,
                    Type = configItem.Type,
                    HelpId = configItem.HelpId

                };

                // GetType is called on Value, so a null Value throws here. Only a Value whose
                // runtime type is exactly long is converted to int; values of other types pass
                // unchanged.
                if (property.Value.GetType().Equals(typeof(long)))
                {
                    property.Value = (int)property.Value;
                }
                config.AddConfigurationItem(property);
            }



            return config;
        }

        /// <summary>
        /// Creates list of commands to write configuration to ECO Lock out of EcoLock configuration.
        /// </summary>
        /// <param name="newConfiguration">EcoLock configuration.</param>
        /// <param name="oldConfiguration">Current EcoLock configuration.</param>
        /// <returns>List of commands to write configuration to ECO Lock.</returns>
        public static List<WriteConfigurationRequest> GetWriteConfigurationRequestsFromConfiguration(LockConfiguration newConfiguration, LockConfiguration oldConfiguration = null)
        {
            // Builds write requests only for the items that need writing: changed items when an
            // old configuration is given, all items otherwise.
            List<WriteConfigurationRequest> requests = new List<WriteConfigurationRequest>();

            // Without an old configuration, every item from the new configuration is a candidate.
            List<Property> itemsToUpdate = newConfiguration.GetAllConfigurationItems();
            
            if (oldConfiguration!=null)
            {
                // Each old item that equals a candidate, as judged by Property's equality, removes
                // that candidate, so only new or changed items stay. List.Remove drops only the
                // first equal element, so one old item removes at most one candidate.
                oldConfiguration.GetAllConfigurationItems().ForEach(oldItem =>
                {
                    if (itemsToUpdate.Contains(oldItem))
                    {
                        itemsToUpdate.Remove(oldItem);
                    }
                });
            }                

            foreach (Property item in itemsToUpdate)
            {
                // Read-only items are skipped even when they changed, so the result can be shorter
                // than itemsToUpdate.
                if (!item.ReadOnly)
                {
                    // A request carries only the address (group and item id), the value and its
                    // type; the other Property fields are not sent.
                    WriteConfigurationRequest request = new WriteConfigurationRequest()
                    {
                        GroupId = item.GroupId,
                        ItemId = item.ItemId,
                        Value = item.Value,
                        Type = item.Type
                    };
                    requests.Add(request);
                }
            }

            return requests;
        }

        /// <summary>
        /// Creates list of lock bookings out of command response.
        /// </summary>
        /// <param name="response">Command response.</param>
        /// <param name="currentEcoLock">Current EcoLock.</param>
        /// <returns>List of lock bookings.</returns>
        public static List<LockBooking> GetLockBookingsFromLatestBookingsResponse(LatestBookingsResponse response, EcoLock currentEcoLock)
        {
            // Maps each latest-booking entry, and ToList runs the mapping at once, so a bad entry
            // fails during this call. DateTime.Parse with the invariant culture throws on a null
            // or unparseable date string. The lock fields are read from currentEcoLock at mapping
            // time, so every booking in one call carries the same lock metadata.
            return response.Bookings.Select(entry => new LockBooking()
            {
                LockerNumber = entry.LockerNumber,
                AdditionalData = entry.AdditionalData,
                BookingNumber = entry.BookingNumber,
                CardId = entry.CardId,
                Type = BookingCodesParser.Parse(entry.Type),
                CardType = CardTypeParser.Parse(entry.CardType),
                CardTypeId = entry.CardType,
                RfidStandard = (RFIDStandard)(entry.RfidStandard),
                Time = DateTime.Parse(entry.DateTime, CultureInfo.InvariantCulture),
                LockName = currentEcoLock.LockName,
                LockType = currentEcoLock.LockType,
                SerialNumber = currentEcoLock.SerialNumber,                
                DeviceBootLoaderVersion = currentEcoLock.DeviceBootLoaderVersion,
                BLEBootLoaderVersion = currentEcoLock.BLE_BL,
                FirmwareVersion = currentEcoLock.FirmwareVersion,
                HardwareVersion = currentEcoLock.HardwareVersion,
                ReaderFirmwareVersion = currentEcoLock.ReaderFirmwareVersion,
                LC_ReaderFirmwareVersion = currentEcoLock.ReaderChip,
                Mode = currentEcoLock.Mode,
                BLEChip = currentEcoLock.BLEChipType.ToString().ToUpperInvariant(),
                BLEFirmwareVersion = currentEcoLock.BLE_FW != null ? currentEcoLock.BLE_FW : currentEcoLock.BLEFirmwareVersion,
            }).ToList();
        }

        /// <summary>
        /// Creates list of error bookings out of command response.
        /// </summary>
        /// <param name="response">Command response.</param>
        /// <param name="currentEcoLock">Current EcoLock.</param>
        /// <returns>List of error bookings.</returns>
        public static List<ErrorBooking> GetErrorBookingsFromErrorBookingsResponse(ErrorBookingsResponse response, EcoLock currentEcoLock)
        {
            // Works like the latest-bookings mapping, but the type code is decoded by the error
            // parser and the repetition count is copied. These bookings carry no card data.
            return response.Bookings.Select(entry => new ErrorBooking()
            {
                LockerNumber = entry.LockerNumber,
                Number = entry.Number,
                DateTime = DateTime.Parse(entry.DateTime, CultureInfo.InvariantCulture),
                Type = BookingCodesErrorParser.Parse(entry.Type),
                SysLogCodeRepetitions = entry.SysLogCodeRepetitions,
                LockName = currentEcoLock.LockName,
                LockType = currentEcoLock.LockType,
                SerialNumber = currentEcoLock.SerialNumber,                
                DeviceBootLoaderVersion = currentEcoLock.DeviceBootLoaderVersion,
                FirmwareVersion = currentEcoLock.FirmwareVersion,
                HardwareVersion = currentEcoLock.HardwareVersion,
                ReaderFirmwareVersion = currentEcoLock.ReaderFirmwareVersion,
                LC_ReaderFirmwareVersion = currentEcoLock.ReaderChip,
                Mode = currentEcoLock.Mode,
                BLEChip = currentEcoLock.BLEChipType.ToString().ToUpperInvariant(),
                BLEBootLoaderVersion = currentEcoLock.BLE_BL,
                BLEFirmwareVersion = currentEcoLock.BLE_FW != null ? currentEcoLock.BLE_FW : currentEcoLock.BLEFirmwareVersion,
            }).ToList();
        }

        /// <summary>
        /// Creates list of hidden bookings out of command response.
        /// </summary>
        /// <param name="response">Command response.</param>
        /// <param name="currentEcoLock">Current EcoLock.</param>
        /// <returns>List of hidden bookings.</returns>
        public static List<HiddenBooking> GetHiddenBookingsFromHiddenBookingsResponse(HiddenBookingsResponse response, EcoLock currentEcoLock)
        {
            // Works like the other booking mappings; the ELC, HLC, SLC and RFU fields are copied
            // as they are, and only Type is decoded.
            return response.Bookings.Select(entry => new HiddenBooking()
            {
                LockerNumber = entry.LockerNumber,
                Number = entry.Number,
                DateTime = DateTime.Parse(entry.DateTime, CultureInfo.InvariantCulture),
                ELC = entry.ELC,
                HLC = entry.HLC,
                RFU = entry.RFU,
                RFU2 = entry.RFU2,
                RFU3 = entry.RFU3,
                SLC = entry.SLC,
                Type = BookingCodesHiddenParser.Parse(entry.Type),
                LockName = currentEcoLock.LockName,
                LockType = currentEcoLock.LockType,
                SerialNumber = currentEcoLock.SerialNumber,                
                DeviceBootLoaderVersion = currentEcoLock.DeviceBootLoaderVersion,
                BLEBootLoaderVersion = currentEcoLock.BLE_BL,
                FirmwareVersion = currentEcoLock.FirmwareVersion,
                HardwareVersion = currentEcoLock.HardwareVersion,
                ReaderFirmwareVersion = currentEcoLock.ReaderFirmwareVersion,
                LC_ReaderFirmwareVersion = currentEcoLock.ReaderChip,
                Mode = currentEcoLock.Mode,
                BLEChip = currentEcoLock.BLEChipType.ToString().ToUpperInvariant(),
                BLEFirmwareVersion = currentEcoLock.BLE_FW != null ? currentEcoLock.BLE_FW : currentEcoLock.BLEFirmwareVersion,
            }).ToList();
        }

        /// <summary>
        /// Creates list of system bookings out of command response.
        /// </summary>
        /// <param name="response">Command response.</param>
        /// <param name="currentEcoLock">Current EcoLock.</param>
        /// <returns>List of system bookings.</returns>
        public static List<SystemBooking> GetSystemBookingsFromSystemBookingsResponse(SystemBookingsResponse response, EcoLock currentEcoLock)
        {
            // Works like the error mapping, with the type code decoded by the system parser. A
            // date that cannot be parsed aborts the whole list.
            return response.Bookings.Select(entry => new SystemBooking()
            {
                LockerNumber = entry.LockerNumber,
                Number = entry.Number,
                DateTime = DateTime.Parse(entry.DateTime, CultureInfo.InvariantCulture),
                Type = BookingCodesSystemParser.Parse(entry.Type),
                SysLogCodesRepetitions = entry.SysLogCodesRepetitions,
                LockName = currentEcoLock.LockName,
                LockType = currentEcoLock.LockType,
                SerialNumber = currentEcoLock.SerialNumber,                
                DeviceBootLoaderVersion = currentEcoLock.DeviceBootLoaderVersion,
                BLEBootLoaderVersion = currentEcoLock.BLE_BL,
                FirmwareVersion = currentEcoLock.FirmwareVersion,
                HardwareVersion = currentEcoLock.HardwareVersion,
                ReaderFirmwareVersion = currentEcoLock.ReaderFirmwareVersion,
                LC_ReaderFirmwareVersion = currentEcoLock.ReaderChip,
                Mode = currentEcoLock.Mode,
                BLEChip = currentEcoLock.BLEChipType.ToString().ToUpperInvariant(),
                BLEFirmwareVersion = currentEcoLock.BLE_FW != null ? currentEcoLock.BLE_FW : currentEcoLock.BLEFirmwareVersion
            }).ToList();
        }

        /// <summary>
        /// Returns pairs of (lock item, applied item) for writable lock items whose value differs
        /// under the != operator from the item with the same group and item id in
        /// appliedConfiguration. A lock item with no counterpart there is skipped, not reported. An
        /// empty result means no differences were found.
        /// </summary>
        public static List<Tuple<Property, Property>> CheckForParameterMismatch(LockConfiguration lockConfig, LockConfiguration appliedConfiguration)
        {
            List<Tuple<Property, Property>> parameterMismatch = new List<Tuple<Property, Property>>();

            foreach (Property item in lockConfig.GetAllConfigurationItems())
            {
                if (!item.ReadOnly) // a readonly parameter cannot have a mismatch
                {
                    // The match is made by group id and item id, so differing names or metadata
                    // are never compared.
                    Property appliedItem = appliedConfiguration.GetItem(item.GroupId, item.ItemId);

                    if (appliedItem != null && (item.Value != appliedItem.Value))
                    {
                        parameterMismatch.Add(new Tuple<Property, Property>(item, appliedItem));
                    }
                }
            }

            return parameterMismatch;
        }
    }
}
