/*
 * Coordinates all traffic with locks attached to serial ports. It tracks which port-backed
 * communicator is selected, keeps a cached model of the selected lock, and offers read, write,
 * time, booking, reset and firmware-update operations. Each operation resolves a null communicator
 * to the selected one and wraps its work in EnterExecutionAsync and LeaveExecution, so one outer
 * call holds a shared semaphore while nested calls reuse its tracker. Port connect and disconnect
 * events select a communicator, read the lock and raise EcoLockChanged. Restarts and updates arm
 * two semaphores that this same event releases, then wait for the lock to vanish and reappear.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.ReadConfiguration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.WriteConfiguration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.LockPeripheral;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.ReadConfiguration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.Exceptions;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.Exceptions;
using LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService
{
    /// <summary>
    /// One instance holds state that all callers share: the selected communicator, the cached lock,
    /// the execution semaphore and the wait semaphores. Calls whose trackers block therefore run
    /// one at a time.
    /// </summary>
    public class EcoLockService
    {
        /// <summary>
        /// Every operation called without a communicator uses this one. Only the port-change
        /// handler and the error path of InitializeCurrentConnectedEcoLock assign it. A reconnect
        /// can replace it with a different object, so code holding an older reference should read
        /// it again.
        /// </summary>
        public EcoLockCommunicator? CurrentSelectedCommunicator { get; private set; }

        /// <summary>
        /// ActualizeCurrentEcoLock and a normal-mode initialization refresh it, and a disconnect or
        /// an initialization failure clears it. It is left as it was when the lock comes up in NTG
        /// mode. Write and update methods read its lock type and firmware versions, so a stale
        /// value changes the outcome of their checks.
        /// </summary>
        public EcoLock? CurrentEcoLock { get; private set; }

        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;
        /// <summary>
        /// This is the source of SerialPortChanged events. WaitForLockAsync also uses it to force a
        /// port removal and to poll for port changes.
        /// </summary>
        private readonly SerialPortManager _manager;
        /// <summary>
        /// Only UpdateFirmwareAsync uses it, and only after that method has restarted the lock into
        /// NTG mode.
        /// </summary>
        private readonly FirmwareUpdateHelper _fwHelper;
        private readonly PeripheralFirmwareUpdateHelper _peripheralFwHelper;
        private readonly HidUpdateHelper _hidUpdateHelper;

        /// <summary>
        /// Holds a communicator for every port reported as connected. Membership depends on
        /// EcoLockCommunicator equality, because removal compares a newly built object with the
        /// stored ones. The first entry becomes the selection whenever nothing is selected.
        /// </summary>
        private readonly HashSet<EcoLockCommunicator> _availableCommunicators;

        /// <summary>
        /// Stops InitWaitHandler from subscribing the handler twice or replacing semaphores that
        /// may already have been released within one wait cycle. It is cleared each time the
        /// handler is unsubscribed.
        /// </summary>
        private bool _initializedWaitHandler;
        /// <summary>
        /// The lock-changed handler releases this when an event arrives while a communicator is
        /// selected, meaning the lock is back. With a maximum count of 1, several such events
        /// before the wait collapse into one signal.
        /// </summary>
        private SemaphoreSlim _reconnectSemaphore = new SemaphoreSlim(0, 1);
        /// <summary>
        /// The handler releases this when an event arrives with no communicator selected, meaning
        /// the lock went away. WaitForLockAsync consumes it in its first step.
        /// </summary>
        private SemaphoreSlim _disconnectSemaphore = new SemaphoreSlim(0, 1);
        /// <summary>
        /// With a count of 1, at most one blocking tracker holds it at a time. Nested calls that
        /// share that tracker pass through without waiting.
        /// </summary>
        private readonly SemaphoreSlim _executionSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Holds the trackers of outer blocking calls that are waiting for or holding the execution
        /// semaphore. Access is guarded by lock because continuations resume on pool threads after
        /// ConfigureAwait(false).
        /// </summary>
        private readonly HashSet<ExecutionTracker> _trackers = new HashSet<ExecutionTracker>();

        /// <summary>
        /// InitializeCurrentConnectedEcoLock sets it from the NTG device info and resets it to
        /// false after a normal-mode read.
        /// </summary>
        public bool UnsupportedLockType { get; set; } = false;

        /// <summary>
        /// True when no outer blocking call is queued or running. Trackers are added before the
        /// semaphore wait and removed just before the release.
        /// </summary>
        public bool Ready { get { return _trackers.Count == 0; } }

        /// <summary>
        /// Raised on selection, refresh, disconnect and initialization failure. Besides informing
        /// listeners, it drives the restart wait: the handler that InitWaitHandler subscribes turns
        /// each event into a disconnect or a reconnect signal.
        /// </summary>
        public event EventHandler<EcoLockChangedEvent>? EcoLockChanged;

        /// <summary>
        /// The service subscribes to port changes here, so ports reported before construction never
        /// reach _availableCommunicators.
        /// </summary>
        public EcoLockService(SerialPortManager serialPortManager, FirmwareUpdateHelper firmwareUpdateHelper, PeripheralFirmwareUpdateHelper peripheralFwHelper, HidUpdateHelper hidUpdateHelper, ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
            _logger = loggerFactory.CreateLogger<EcoLockService>();
            _availableCommunicators = new();
            _manager = serialPortManager;
            _fwHelper = firmwareUpdateHelper;
            _peripheralFwHelper = peripheralFwHelper;
            _manager.SerialPortChanged += SerialPortChangedEventHandler;
            _hidUpdateHelper = hidUpdateHelper;
        }

        /// <summary>
        /// Asks a lock in NTG mode for its device information with a single NTG request and decodes
        /// the reply. InitializeCurrentConnectedEcoLock uses it when the selected lock reports the
        /// NTG protocol.
        /// </summary>
        private async Task<EcoLockCommunication.CommunicationNTG.Commands.NTGDeviceInfo> ReadDeviceInformationViaNTG(EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            if (communicator == null)
                communicator = CurrentSelectedCommunicator;

            try
            {
                EcoLockCommunication.CommunicationNTG.Commands.NTGDeviceInfo deviceInfo = new EcoLockCommunication.CommunicationNTG.Commands.NTGDeviceInfo();
                if (tracker == null)
                    tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Read Lock default informations");


                EcoLockCommunication.CommunicationNTG.Commands.NTGCommand req = new EcoLockCommunication.CommunicationNTG.Commands.NTGCommand((ushort)EcoLockCommunication.CommunicationNTG.Commands.NTGCommandCodes.GetDeviceInformation) { };
                // The request carries only the command code. The Data bytes of the reply go
                // unchanged to FromByteArray.
                EcoLockCommunication.CommunicationNTG.Commands.NTGCommand res = await communicator.SendNtgRequestAsync<EcoLockCommunication.CommunicationNTG.Commands.NTGCommand, EcoLockCommunication.CommunicationNTG.Commands.NTGCommand>(req, 5000);

                deviceInfo.FromByteArray(res.Data);

                return deviceInfo;
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Builds the full lock model from four requests on the same communicator and tracker.
        /// Depth trace with no tracker passed: the outer enter creates the tracker and takes the
        /// semaphore (depth 1). Each nested read raises the depth to 2 and lowers it back to 1. The
        /// final leave brings it to 0 and releases the semaphore.
        /// </summary>
        public async Task<EcoLock> ReadLockAsync(EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            if (communicator == null)
                communicator = CurrentSelectedCommunicator;

            try
            {
                _logger.LogInformation($"{communicator}: Read all lock information");
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                EcoLock lockInfo = await ReadLockInformationAsync(communicator, tracker).ConfigureAwait(false);
                // The configuration read needs the lock type, so device info must be read first.
                lockInfo.Configuration = await ReadLockConfigurationAsync(lockInfo.LockType, communicator, tracker).ConfigureAwait(false);
                lockInfo.DateTime = await ReadDateTimeAsync(communicator, tracker).ConfigureAwait(false);

                // Asks for the reader firmware version over the normal protocol. The reply is used
                // only to set ReaderUpdatePossible.
                ReaderFirmwareVersionResponse readerFirmwareUpdate = await communicator.SendRequestAsync<ReaderFirmwareVersionResponse, ReaderFirmwareVersionRequest>(new ReaderFirmwareVersionRequest(), -1).ConfigureAwait(false);
                // An update counts as possible only when state is 0 and the version string is
                // non-empty. For example, state 0 with an empty version gives false.
                lockInfo.ReaderUpdatePossible = readerFirmwareUpdate.State.Equals(0) && !string.IsNullOrEmpty(readerFirmwareUpdate.ReaderFWVersion);

                _logger.LogInformation($"{communicator}: Lock information read: {lockInfo.LockName}; serial number: {lockInfo.SerialNumber}; lock number: {lockInfo.LockerNumber}");
                return lockInfo;
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Reads device info over the normal protocol and maps it to a new EcoLock. Only
        /// ReadLockAsync fills in configuration, time and the reader flag afterwards.
        /// </summary>
        public async Task<EcoLock> ReadLockInformationAsync(EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Read Lock default informations");

                DeviceInfoResponse deviceInfo = await communicator.SendRequestAsync<DeviceInfoResponse, DeviceInfoRequest>(new DeviceInfoRequest(), -1).ConfigureAwait(false);
                return CommandModelMapper.GetLockFromDeviceInfo(deviceInfo);
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// The lock type is not sent to the lock. It goes to the mapper together with the group
        /// response and the value response.
        /// </summary>
        public async Task<LockConfiguration> ReadLockConfigurationAsync(int lockType, EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            // Entered before the try block, so LeaveExecution runs only after the enter has
            // completed.
            tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
            try
            {
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Read Lock configuration");


                // Group descriptions are requested before the values, and the mapper combines both
                // responses.
                ConfigurationGroupResponse configGroupResponse = await communicator.SendRequestAsync<ConfigurationGroupResponse, ConfigurationGroupRequest>(new ConfigurationGroupRequest(), -1).ConfigureAwait(false);
                ConfigurationResponse configurations = await communicator.SendRequestAsync<ConfigurationResponse, ConfigurationRequest>(new ConfigurationRequest(), -1).ConfigureAwait(false);

                return CommandModelMapper.GetConfigurationFromResponse(configGroupResponse, configurations, lockType);
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Reads the stored personal locker cards in one request and maps them into a deck. The
        /// request passes 6000 as its second argument, where most requests pass -1.
        /// </summary>
        public async Task<PersonalLockerCardsDeck> ReadPersonalLockerCardsAsync(int lockType, EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
            try
            {
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Read PersonalLocker Card datas");

                PersonalLockerCardResponse cardCIDResponse = await communicator.SendRequestAsync<PersonalLockerCardResponse, PersonalLockerCardRequest>(new PersonalLockerCardRequest(), 6000).ConfigureAwait(false);

                return CommandModelMapper.GetPersonalLockerCardDatasFromResponse(cardCIDResponse);
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Writes a configuration in a fixed order: compare the lock type with the lock's live
        /// configuration, write the cards, open a configuration session, write the parameters,
        /// close the session, then read the lock again and verify. CurrentEcoLock must be set,
        /// because its lock type drives the first read.
        /// </summary>
        public async Task WriteLockConfigurationAsync(LockConfiguration config, bool overrideAllParameters = false, EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null, PersonalLockerCardsDeck? cards = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Write lock configuration");

                // The live configuration serves both for the type check and as the baseline the
                // mapper compares against.
                LockConfiguration currentEcoLockConfiguration = await ReadLockConfigurationAsync(this.CurrentEcoLock!.LockType, communicator, tracker).ConfigureAwait(false);

                // A configuration for a different lock type is rejected before anything is
                // written.
                if (currentEcoLockConfiguration.LockType != config.LockType)
                {
                    throw new LockConfigurationMismatchException(config, currentEcoLockConfiguration);
                }

                // Cards are written before the session opens. The first rejected card throws, and
                // no session is started.
                if (cards != null)
                {
                    foreach (PersonalLockerCard card in cards.cards)
                    {

                        EcoLockCommunication.CommunicationG7.Commands.WriteConfiguration.WritePersonalLockerCardsRequest cardRequest = new EcoLockCommunication.CommunicationG7.Commands.WriteConfiguration.WritePersonalLockerCardsRequest();
                        cardRequest.CID = card.cardId;
                        cardRequest.IdType = card.IdType;

                        EcoLockCommunication.CommunicationG7.Commands.WriteConfiguration.WritePersonalLockerCardsResponse cardResponse = await communicator.SendRequestAsync<EcoLockCommunication.CommunicationG7.Commands.WriteConfiguration.WritePersonalLockerCardsResponse, EcoLockCommunication.CommunicationG7.Commands.WriteConfiguration.WritePersonalLockerCardsRequest>(cardRequest, -1).ConfigureAwait(false);
                        if (cardResponse.State != 0)
                            throw new LockDidNotAcceptCommandException(cardRequest, cardResponse);
                    }
                }


                // A non-zero state aborts here, before any parameter is written, so there is no
                // session to close.
                StartConfigurationRequest startConfigRequest = new();
                StartConfigurationResponse startConfigurationResponse = await communicator.SendRequestAsync<StartConfigurationResponse, StartConfigurationRequest>(startConfigRequest, -1).ConfigureAwait(false);
                if (startConfigurationResponse.State != 0)
                    throw new CouldNotStartConfigurationException(startConfigRequest, startConfigurationResponse);

                // Passing null as the baseline leaves the mapper only the new configuration to
                // build requests from.
                if (overrideAllParameters)
                    currentEcoLockConfiguration = null;

                List<WriteConfigurationRequest> parameterRequests = CommandModelMapper.GetWriteConfigurationRequestsFromConfiguration(config, currentEcoLockConfiguration);
                // Rejected parameters are collected rather than thrown. The loop can then finish,
                // and the end request still closes the session.
                List<Tuple<WriteConfigurationResponse, WriteConfigurationRequest>> notAcceptedParameters = new();
                foreach (var writeConfigurationRequest in parameterRequests)
                {
                    WriteConfigurationResponse writeParameterResponse = await communicator.SendRequestAsync<WriteConfigurationResponse, WriteConfigurationRequest>(writeConfigurationRequest, -1).ConfigureAwait(false);
                    if (writeParameterResponse.State != 0)
                    {
                        notAcceptedParameters.Add(new Tuple<WriteConfigurationResponse, WriteConfigurationRequest>(writeParameterResponse, writeConfigurationRequest));
                    }
                }

                // If the end request fails, that error is thrown ahead of the collected parameter
                // rejections.
                EndConfigurationRequest endConfigRequest = new();
                EndConfigurationResponse endConfigResponse = await communicator.SendRequestAsync<EndConfigurationResponse, EndConfigurationRequest>(endConfigRequest, -1).ConfigureAwait(false);
                if (endConfigResponse.State != 0)
                    throw new LockDidNotAcceptCommandException(endConfigRequest, endConfigResponse);

                if (notAcceptedParameters.Count != 0)
                    throw new ParametersNotAppliedToConfigurationException(notAcceptedParameters);

                // The refresh reads through CurrentSelectedCommunicator, not the communicator
                // argument, and it also raises EcoLockChanged.
                await ActualizeCurrentEcoLock(tracker).ConfigureAwait(false);
                // Each pair holds two Property values that the mapper found unequal after the
                // write. One or more pairs fail the call, even though the lock accepted every
                // request.
                List<Tuple<Property, Property>> mismatchedParameters = CommandModelMapper.CheckForParameterMismatch(this.CurrentEcoLock!.Configuration, config);
                if (mismatchedParameters.Count > 0)
                    throw new IncorrectValueException(mismatchedParameters);
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Reads the master card through the lock and returns the text of CID_LSB, padded with '0'
        /// to at least 16 characters. For example, "12AB34CD" becomes "12AB34CD00000000". A value
        /// of 16 or more characters comes back unchanged. The request passes 6000 as its second
        /// argument.
        /// </summary>
        public async Task<string> ReadMasterCardFromNFC(EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;
                StringBuilder strBuilder = new StringBuilder();
                _logger.LogInformation($"{communicator}: Read Mastercard via lock");

                MasterCardRFIDResponse cardResponse = await communicator.SendRequestAsync<MasterCardRFIDResponse, MasterCardRFIDRequest>(new MasterCardRFIDRequest(), 6000).ConfigureAwait(false);
                strBuilder.Append(cardResponse.CID_LSB);

                return strBuilder.ToString().PadRight(16, '0');
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Resets the secure element, switches it to its bootloader, and flashes the bootloader and
        /// then the firmware. A reset that does not report state 0 fails the update.
        /// This method does not take the execution semaphore itself; it only forwards the tracker
        /// to the helper.
        /// </summary>
        public async Task UpdateHIDSEChip(Action<FirmwareUpdateProgress>? progressCallback, FirmwareUpdateParameters parameters, EcoLockCommunicator? communicator = null,
            ExecutionTracker? tracker = null, UpdateResult? result = null)
        {
            // The communicator is resolved once here. Every helper call below receives it and the
            // caller's tracker as given.
            if (communicator == null)
                communicator = CurrentSelectedCommunicator;


            // The state query and the first reset run before the file is read, so a bad file fails
            // only after the chip has already been reset once.
            await _hidUpdateHelper.GetHidStateAsync(communicator, progressCallback, tracker);
            await _hidUpdateHelper.ResetHidAsync(communicator, progressCallback, tracker);



            // The container is read once and supplies both the bootloader flash and the firmware
            // flash below.
            HidSeFirmwareContainer firmwareContainer = await _hidUpdateHelper.ReadHIDSEencFileData(parameters.FwFile);

            await _hidUpdateHelper.SetHidToBootloaderAsync(communicator, progressCallback, tracker);
            // Each flash has its own reset before it. That reset's result State must be 0 for the
            // flash to start.
            if ((await _hidUpdateHelper.ResetHidAsync(communicator, progressCallback, tracker)).HID_OKSE_ControlResult.State == 0)
                await _hidUpdateHelper.DoHidBootLoaderUpdate(firmwareContainer, communicator, progressCallback, tracker);
            else
                throw new FirmwareTransmissionException("failed Reset OMNIKEY Secure Element");

            if ((await _hidUpdateHelper.ResetHidAsync(communicator, progressCallback, tracker)).HID_OKSE_ControlResult.State == 0)
                await _hidUpdateHelper.DoHIDFirmwareUpdateAsync(firmwareContainer, communicator, progressCallback, tracker);
            else
                throw new FirmwareTransmissionException("failed Reset OMNIKEY Secure Element");

            // A final reset after the firmware flash must also report 0 before success is
            // reported.
            if ((await _hidUpdateHelper.ResetHidAsync(communicator, progressCallback, tracker)).HID_OKSE_ControlResult.State != 0)
                throw new FirmwareTransmissionException("failed Reset OMNIKEY Secure Element");


            // Progress reaches 100 only here, after every reset has reported 0.
            progressCallback?.Invoke(new FirmwareUpdateProgress()
            {
                StatusText = "Done",
                ProgressPercentage = 100,
            });

        }

        /// <summary>
        /// Skips when the installed reader version matches and skipping is allowed. Otherwise it
        /// counts the update, transfers the file, refreshes the cached lock for the selected
        /// communicator, and finishes with a normal-mode restart.
        /// </summary>
        public async Task UpdateReaderFirmwareAsync(Action<FirmwareUpdateProgress>? progressCallback,
            FirmwareUpdateParameters parameters,
            EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null, UpdateResult? result = null)
        {
            var fwFile = parameters.FwFile;
            var fwVersion = parameters.FwVersion;
            var skip = parameters.SkipIfAlreadyInstalled;
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Update reader firmware");
                progressCallback?.Invoke(new FirmwareUpdateProgress("Update Reader Firmware"));

                // A null CurrentEcoLock or an unparsable version makes the match false, so the
                // update then runs even with the skip flag set.
                if (AreMatchingVersions(this.CurrentEcoLock?.ReaderFirmwareVersion, fwVersion) && skip)
                {
                    if (result != null)
                        result.ReaderUpdateSkipped = true;
                    _logger.LogInformation($"{communicator}: Reader Firmware version already installed");
                    // the version is already correct and the skip flag is set.
                    return;
                }

                // Counted before the transfer starts, so a transfer that fails is still counted. A
                // skip leaves the counter unchanged.
                if (result != null)
                    result.FirmWareUpdateCounter++;

                // The helper receives no tracker. It runs while this call's execution is entered.
                await _peripheralFwHelper.DoReaderFirmwareUpdateAsync(communicator, fwFile, progressCallback).ConfigureAwait(false);


                // Only the selected lock's cached model is refreshed. An update on another
                // communicator leaves CurrentEcoLock unchanged.
                if (communicator == this.CurrentSelectedCommunicator)
                    await ActualizeCurrentEcoLock(tracker).ConfigureAwait(false);

                // restartRequired keeps its default of true, so the lock restarts even though it
                // is already in normal mode. The returned communicator replaces the old one for
                // the final log line.
                communicator = await RestartLockAsync(communicator: communicator, tracker: tracker).ConfigureAwait(false);
                _logger.LogInformation($"{communicator}: Reader firmware update done");
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// The same routine handles the BLE firmware and, when bleBootloaderUpdate is set, the BLE
        /// bootloader. The skip check always compares against BLE_FW using the firmware parameters'
        /// version.
        /// </summary>
        public async Task UpdateBLESilabsFirmwareAsync(bool bleBootloaderUpdate, Action<FirmwareUpdateProgress>? progressCallback,
            FirmwareUpdateParameters parameters, FirmwareUpdateParameters bootloaderParameters,
            EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null, UpdateResult? result = null)
        {
            var fwFile = parameters.FwFile;
            var fwVersion = parameters.FwVersion;
            string? bootloaderFile = null;
            bool skip = parameters.SkipIfAlreadyInstalled;

            // bootloaderParameters is read only when the flag is set. Otherwise bootloaderFile
            // stays null, and the helper receives that null as its last argument.
            if (bleBootloaderUpdate)
            {
                bootloaderFile = bootloaderParameters.FwFile;
            }


            if (communicator == null)
                communicator = CurrentSelectedCommunicator;

            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                // Only the log text and progress text differ here. The mode choice reaches the
                // helper through bootloaderFile.
                if (!bleBootloaderUpdate)
                {
                    _logger.LogInformation($"{communicator}: Update BLE Silabes Firmware");
                    progressCallback?.Invoke(new FirmwareUpdateProgress("Update BLE Silabes Firmware"));
                }
                else
                {
                    _logger.LogInformation($"{communicator}: Update BLE BootLoader");
                    progressCallback?.Invoke(new FirmwareUpdateProgress("Update BLE BootLoader"));
                }

                // A skip returns before counting or transferring, and the finally block still
                // leaves execution.
                if (AreMatchingVersions(this.CurrentEcoLock?.BLE_FW, fwVersion) && skip)
                {
                    // the version is already correct and the skip flag is set.
                    if (result != null)
                        result.BleUpdateSkipped = true;
                    _logger.LogInformation($"{communicator}: BLE Firmware version already installed");
                    return;
                }

                if (result != null)
                    result.FirmWareUpdateCounter++;

                // The firmware and bootloader files go to the helper in one call. Unlike the
                // reader update, no restart follows.
                await _peripheralFwHelper.DoBLESilabsFirmwareUpdateAsync(communicator, fwFile, progressCallback, bootloaderFile).ConfigureAwait(false);

                if (communicator == this.CurrentSelectedCommunicator)
                    await ActualizeCurrentEcoLock(tracker).ConfigureAwait(false);

                _logger.LogInformation($"{communicator}: BLE Firmware update done");
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the original exception with its stack, so callers see the
                // helper's error.
                _logger.LogError(ex, $"BLE Firmware update failed");
                throw;
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Follows the same skip, count and refresh pattern as the other BLE routine. This helper
        /// also receives the cached lock model, which can be null.
        /// </summary>
        public async Task UpdateBLEFirmwareAsync(
            Action<FirmwareUpdateProgress>? progressCallback, FirmwareUpdateParameters parameters,
            EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null, UpdateResult? result = null)
        {
            var fwFile = parameters.FwFile;
            var fwVersion = parameters.FwVersion;
            var skip = parameters.SkipIfAlreadyInstalled;
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Update BLE Firmware");
                progressCallback?.Invoke(new FirmwareUpdateProgress("Update BLE Firmware"));
                if (AreMatchingVersions(this.CurrentEcoLock?.BLE_FW, fwVersion) && skip)
                {
                    // the version is already correct and the skip flag is set.
                    if (result != null)
                        result.BleUpdateSkipped = true;
                    _logger.LogInformation($"{communicator}: BLE Firmware version already installed");
                    return;
                }

                if (result != null)
                    result.FirmWareUpdateCounter++;

                // CurrentEcoLock is passed in its state before the update. The refresh below runs
                // only after the helper returns.
                await _peripheralFwHelper.DoBleFirmwareUpdateAsync(communicator, fwFile, progressCallback, this.CurrentEcoLock).ConfigureAwait(false);

                if (communicator == this.CurrentSelectedCommunicator)
                    await ActualizeCurrentEcoLock(tracker).ConfigureAwait(false);

                _logger.LogInformation($"{communicator}: BLE Firmware update done");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"BLE Firmware update failed");
                throw;
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Reads the latest bookings in one request. The cached lock model, which may be null, goes
        /// to the mapper along with the response.
        /// </summary>
        public async Task<List<LockBooking>> ReadBookingsAsync(EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Read Bookings");

                EcoLockCommunication.CommunicationG7.Commands.Bookings.LatestBookingsResponse bookingsResponse = await communicator.SendRequestAsync<EcoLockCommunication.CommunicationG7.Commands.Bookings.LatestBookingsResponse, EcoLockCommunication.CommunicationG7.Commands.Bookings.LatestBookingsRequest>(new EcoLockCommunication.CommunicationG7.Commands.Bookings.LatestBookingsRequest(), -1).ConfigureAwait(false);
                return CommandModelMapper.GetLockBookingsFromLatestBookingsResponse(bookingsResponse, this.CurrentEcoLock);
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Same pattern as ReadBookingsAsync, applied to error bookings. Failures reach the caller.
        /// </summary>
        public async Task<List<ErrorBooking>> ReadErrorBookingsAsync(EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Read Error-Bookings");

                EcoLockCommunication.CommunicationG7.Commands.Bookings.ErrorBookingsResponse errorBookingsResponse = await communicator.SendRequestAsync<EcoLockCommunication.CommunicationG7.Commands.Bookings.ErrorBookingsResponse, EcoLockCommunication.CommunicationG7.Commands.Bookings.ErrorBookingsRequest>(new EcoLockCommunication.CommunicationG7.Commands.Bookings.ErrorBookingsRequest(), -1).ConfigureAwait(false);
                return CommandModelMapper.GetErrorBookingsFromErrorBookingsResponse(errorBookingsResponse, this.CurrentEcoLock);
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Unlike the other booking reads, this method logs any failure, including a failure to
        /// enter execution, and returns null. Callers must check for null rather than catch an
        /// exception.
        /// </summary>
        public async Task<List<HiddenBooking>?> ReadHiddenBookingsAsync(EcoLockCommunicator? communicator = null,
            ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Read Hidden-Bookings");

                // Passes 8000 as its second argument, where the other booking reads pass -1.
                EcoLockCommunication.CommunicationG7.Commands.Bookings.HiddenBookingsResponse hiddenBookingsResponse = await communicator.SendRequestAsync<EcoLockCommunication.CommunicationG7.Commands.Bookings.HiddenBookingsResponse, EcoLockCommunication.CommunicationG7.Commands.Bookings.HiddenBookingsRequest>(new EcoLockCommunication.CommunicationG7.Commands.Bookings.HiddenBookingsRequest(), 8000).ConfigureAwait(false);
                return CommandModelMapper.GetHiddenBookingsFromHiddenBookingsResponse(hiddenBookingsResponse, this.CurrentEcoLock);
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return null;
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }
        /// <summary>
        /// Same pattern again, for system bookings. Failures reach the caller.
        /// </summary>
        public async Task<List<SystemBooking>> ReadSystemBookingsAsync(EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Read System-Bookings");

                EcoLockCommunication.CommunicationG7.Commands.Bookings.SystemBookingsResponse latestSystemBookingsResponse = await communicator.SendRequestAsync<EcoLockCommunication.CommunicationG7.Commands.Bookings.SystemBookingsResponse, EcoLockCommunication.CommunicationG7.Commands.Bookings.SystemBookingsRequest>(new EcoLockCommunication.CommunicationG7.Commands.Bookings.SystemBookingsRequest(), -1).ConfigureAwait(false);
                return CommandModelMapper.GetSystemBookingsFromSystemBookingsResponse(latestSystemBookingsResponse, this.CurrentEcoLock);
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Sends a date and time to the lock. On success for the selected communicator, it
        /// refreshes the cached lock so the cached DateTime is read fresh.
        /// </summary>
        public async Task SetTimeAsync(DateTime dateTime, bool ignoreDaylightSavingTime = false, EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                // hardware does not support daylight saving time and does, therefore, expect a time in winter time.
                if (!ignoreDaylightSavingTime && TimeZoneInfo.Local.SupportsDaylightSavingTime && dateTime.IsDaylightSavingTime())
                {
                    _logger.LogInformation($"{communicator}: Set DateTime to {dateTime.AddHours(-1)}(current time {dateTime})");
                    dateTime = dateTime.AddHours(-1);
                }
                else
                {
                    _logger.LogInformation($"{communicator}: Set DateTime to {dateTime}");
                }

                EcoLockCommunication.CommunicationG7.Commands.TimeCommands.SetDateTimeRequest dateTimeRequest = new() { Date = dateTime };
                EcoLockCommunication.CommunicationG7.Commands.TimeCommands.SetDateTimeResponse dateTimeResponse = await communicator.SendRequestAsync<EcoLockCommunication.CommunicationG7.Commands.TimeCommands.SetDateTimeResponse, EcoLockCommunication.CommunicationG7.Commands.TimeCommands.SetDateTimeRequest>(dateTimeRequest, -1).ConfigureAwait(false);
                // A non-zero state throws before the refresh, so the cached model stays as it was.
                if (dateTimeResponse.State != 0)
                    throw new DateTimeNotSetException(dateTimeRequest, dateTimeResponse);

                if (communicator == this.CurrentSelectedCommunicator)
                    await ActualizeCurrentEcoLock(tracker).ConfigureAwait(false);
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Returns the lock's date and time as received. Unlike SetTimeAsync, it applies no
        /// daylight saving adjustment.
        /// </summary>
        public async Task<DateTime> ReadDateTimeAsync(EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Read DateTime");

                DateTime lockDateTime = (await communicator.SendRequestAsync<EcoLockCommunication.CommunicationG7.Commands.TimeCommands.GetDateTimeResponse, EcoLockCommunication.CommunicationG7.Commands.TimeCommands.GetDateTimeRequest>(new EcoLockCommunication.CommunicationG7.Commands.TimeCommands.GetDateTimeRequest(), -1).ConfigureAwait(false)).Date;

                _logger.LogInformation($"{communicator}: Received DateTime {lockDateTime}");
                return lockDateTime;
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Sends one alive request and discards the response. Only an exception from the send makes
        /// this call fail.
        /// </summary>
        public async Task SendKeepAliveRequest(EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Send keep alive");
                await communicator.SendRequestAsync<AliveResponse, AliveRequest>(new AliveRequest(), -1).ConfigureAwait(false);
                _logger.LogInformation($"{communicator}: Received keep alive");
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Sends an initialize request, then waits for the lock to drop off and come back before it
        /// checks the response state.
        /// </summary>
        public async Task TotalLockReset(EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Initialize lock (reset)");
                EcoLockCommunication.CommunicationG7.Commands.InitializeRequest request = new();

                // The handler is armed before the request, so a disconnect that happens while the
                // request is still in flight is already counted.
                InitWaitHandler();
                EcoLockCommunication.CommunicationG7.Commands.InitializeResponse result = await communicator.SendRequestAsync<EcoLockCommunication.CommunicationG7.Commands.InitializeResponse,
                    EcoLockCommunication.CommunicationG7.Commands.InitializeRequest>(request, -1).ConfigureAwait(false);

                // The wait runs even for a rejected request. A non-zero state is therefore
                // reported only after the reconnect wait has finished or thrown.
                await WaitForLockAsync(tracker).ConfigureAwait(false);
                if (result.State != 0)
                    throw new LockDidNotAcceptCommandException(request, result);
            }
            finally
            {
                // Repeats WaitForLockAsync's cleanup, so a failure before the wait does not leave
                // the handler subscribed.
                this.EcoLockChanged -= WaitForLockChangeEventHandler;
                _initializedWaitHandler = false;
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Runs antenna adjustment. States 0 and 0x02 both count as accepted; any other state
        /// throws.
        /// </summary>
        public async Task DoAntennaAdjustmentAfterDisconnect(EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;
                _logger.LogInformation($"{communicator}: Antenna adjustment");
                AntennaAdjustmentRequest antennaRequest = new();
                AntennaAdjustmentResponse antennaResponse = await communicator.SendRequestAsync<AntennaAdjustmentResponse, AntennaAdjustmentRequest>(antennaRequest, -1).ConfigureAwait(false);
                if (antennaResponse.State != 0 && antennaResponse.State != 0x02)
                    throw new LockDidNotAcceptCommandException(antennaRequest, antennaResponse);
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Compares the first, second and optional third number. "1.2" on the lock against "1.2.0"
        /// matches, because a missing third part on the lock requires the selected third part to be
        /// 0. "1.2.3" against "1.2.4" does not match. Null or blank input, or text the pattern
        /// cannot split into numbers, ends in false rather than an exception.
        /// </summary>
        private bool AreMatchingVersions(string? lockVersion, string? selectedVersion)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(lockVersion) || string.IsNullOrWhiteSpace(selectedVersion))
                    return false;
                // The match can start anywhere in the text, so a leading "v" is skipped. The dots
                // are optional, so a digit run can be split: "12" yields 1 and 2.
                var versionRegex = new System.Text.RegularExpressions.Regex(@"(\d+)\.?(\d+)\.?(\d+)?");

                var lockVersionMatch = versionRegex.Match(lockVersion);
                var selectedVersionMatch = versionRegex.Match(selectedVersion);
                if (int.Parse(lockVersionMatch.Groups[1].ToString()) != int.Parse(selectedVersionMatch.Groups[1].ToString()))
                    return false;
                if (int.Parse(lockVersionMatch.Groups[2].ToString()) != int.Parse(selectedVersionMatch.Groups[2].ToString()))
                    return false;
                // Only the lock's third part chooses the branch. When the lock has a third part
                // and the selected version has none, the parse fails and the catch returns false.
                if (string.IsNullOrWhiteSpace(lockVersionMatch.Groups[3].Value))
                    return int.Parse(selectedVersionMatch.Groups[3].ToString()) == 0;
                else
                    return int.Parse(lockVersionMatch.Groups[3].ToString()) == int.Parse(selectedVersionMatch.Groups[3].ToString());
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Restarts into normal mode every time, because RestartLockAsync is called with its
        /// restartRequired default of true. Progress is reported before and after the restart.
        /// </summary>
        public async Task RestartLockAfterFirmwareUpdatesAsync(Action<FirmwareUpdateProgress>? progressCallback,
            bool waitForSiteKey = true, EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: restart lock");
                // A RestartToNormal report is always sent first. The branch below then sends a
                // second report whose status depends on waitForSiteKey.
                progressCallback?.Invoke(new FirmwareUpdateProgress("Restart lock",
                    FirmwareUpdateStatus.RestartToNormal));
                try
                {

                    if (waitForSiteKey)
                        progressCallback?.Invoke(new FirmwareUpdateProgress("Restart lock, please provide Service Key if necessary",
                            FirmwareUpdateStatus.RestartAndWaitForServiceKey));
                    else
                        progressCallback?.Invoke(new FirmwareUpdateProgress("Restart lock",
                            FirmwareUpdateStatus.RestartToNormal));
                    communicator = await RestartLockAsync(communicator: communicator, tracker: tracker).ConfigureAwait(false);
                }
                catch (LockDidNotReconnectException ex)
                {
                    // Only a reconnect failure is rewrapped as a firmware update error.
                    // RestartLockAsync already wraps every other failure in
                    // CouldNotResetDeviceException, which passes through unchanged.
                    throw new FirmwareUpdateException(ex);
                }

                progressCallback?.Invoke(new FirmwareUpdateProgress("Finished restart",
                    FirmwareUpdateStatus.Done));
                _logger.LogInformation($"{communicator}: lock restart done");
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Returns true only when the firmware file contains a bootloader and the bootloader flash
        /// ran. A skip, or a file without bootloader data, returns false.
        /// </summary>
        public async Task<bool> UpdateFirmwareAsync(Action<FirmwareUpdateProgress>? progressCallback,
            FirmwareUpdateParameters parameters,
            bool waitForSiteKey = true, EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null, UpdateResult? result = null)
        {

            var fwFile = parameters.FwFile;
            var fwVersion = parameters.FwVersion;
            var skip = parameters.SkipIfAlreadyInstalled;
            bool monitorFile = false;
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Update firmware");
                progressCallback?.Invoke(new FirmwareUpdateProgress("Firmware Update started",
                    FirmwareUpdateStatus.RestartToNtg));

                // On a skip no restart happens, and Done is reported twice: once for the skip and
                // once after this branch.
                if (AreMatchingVersions(this.CurrentEcoLock?.FirmwareVersion, fwVersion) && skip)
                {
                    // the version is already correct and the skip flag is set.
                    if (result != null)
                        result.FwUpdateSkipped = true;
                    progressCallback?.Invoke(new FirmwareUpdateProgress("Firmware version already installed",
                    FirmwareUpdateStatus.Done));
                }
                else
                {
                    if (result != null)
                        result.FirmWareUpdateCounter++;
                    progressCallback?.Invoke(new FirmwareUpdateProgress("Reboot lock into boot mode"));
                    try
                    {
                        // restartRequired is false here, so a lock already in NTG mode is not
                        // restarted again.
                        communicator = await RestartLockAsync(CommunicationProtocol.NTG, false, communicator: communicator, tracker: tracker).ConfigureAwait(false);
                    }
                    catch (LockDidNotReconnectException ex)
                    {
                        throw new FirmwareUpdateException(ex);
                    }

                    progressCallback?.Invoke(new FirmwareUpdateProgress("Update firmware"));

                    _logger.LogInformation($"{communicator}: Start Firmware-update");
                    FirmwareFile firmwareFile = _fwHelper.GetFirmwareUpdateFile(fwFile);
                    //check bootloader exists
                    if (firmwareFile.BootloaderHeaderByte?.Length > 0 && firmwareFile.BootloaderDataByte?.Length > 0)
                    {
                        // Both the header and the data must be non-empty. A null array turns its
                        // comparison false, so the bootloader step is skipped.
                        monitorFile = true;
                        // The helpers use CurrentSelectedCommunicator, which is the same object
                        // the NTG restart just returned.
                        await _fwHelper.DoBootLoaderUpdate(firmwareFile, CurrentSelectedCommunicator, progressCallback, tracker);

                        // Waits for the drop and return that follow the bootloader flash. With
                        // these values the worst case is 5000 + 4000 + 5000 = 14000 ms.
                        await WaitForLockAsync(tracker, 5000, 5000).ConfigureAwait(false);
                    }

                    await _fwHelper.DoFirmwareUpdateAsync(firmwareFile, CurrentSelectedCommunicator, progressCallback, tracker).ConfigureAwait(false);

                    // No restart request is sent after the firmware transfer. The handler is armed
                    // here, before progress is reported, and the waits below only watch for a
                    // disconnect followed by a reconnect.
                    this.InitWaitHandler();
                    // Both branches wait the same way, with a worst case of 5000 + 4000 + 10000 =
                    // 19000 ms. Only the progress status differs.
                    if (waitForSiteKey)
                    {
                        progressCallback?.Invoke(new FirmwareUpdateProgress("Restart lock, please provide Service Key if necessary",
                          FirmwareUpdateStatus.RestartAndWaitForServiceKey));
                        await WaitForLockAsync(tracker, 5000, 10000);

                    }
                    else
                    {
                        progressCallback?.Invoke(new FirmwareUpdateProgress("Restart lock",
                            FirmwareUpdateStatus.RestartToNormal));
                        await WaitForLockAsync(tracker, 5000, 10000);
                    }
                }


                progressCallback?.Invoke(new FirmwareUpdateProgress("Finished Update",
                    FirmwareUpdateStatus.Done));
                _logger.LogInformation($"{communicator}: Firmware update done");

            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
                LeaveExecution(tracker);
            }
            return monitorFile;
        }

        /// <summary>
        /// Waits 5000 ms by blocking a pool thread, then sends an NTG exit-bootloader command
        /// without entering execution. The first response byte must be 0x00 or 0x01. The method
        /// returns the selected communicator, not the argument.
        /// </summary>
        public async Task<EcoLockCommunicator?> InstallPreparationBootLoader(EcoLockCommunicator communicator, ExecutionTracker? tracker = null)
        {
            await Task.Run(() => { Thread.Sleep(5000); });
            if (communicator == null)
                communicator = CurrentSelectedCommunicator;


            EcoLockCommunication.CommunicationNTG.Commands.NTGCommand req = new EcoLockCommunication.CommunicationNTG.Commands.NTGCommand((ushort)EcoLockCommunication.CommunicationNTG.Commands.NTGCommandCodes.ExitBootloader) { };
            EcoLockCommunication.CommunicationNTG.Commands.NTGCommand response = await communicator.SendNtgRequestAsync<EcoLockCommunication.CommunicationNTG.Commands.NTGCommand, EcoLockCommunication.CommunicationNTG.Commands.NTGCommand>(req, -1).ConfigureAwait(false);

            if (response.Data == null || response.Data.Length == 0 || (response.Data[0] != 0x00 && response.Data[0] != 0x01))
            {
                throw new CouldNotResetDeviceException(req, response);
            }


            return CurrentSelectedCommunicator;
        }

        /// <summary>
        /// Uses the same acceptance rule as the antenna adjustment: state 0 or 0x02 passes, and any
        /// other state throws.
        /// </summary>
        public async Task ResetBatteryAlarm(EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                _logger.LogInformation($"{communicator}: Battery Alarm reset");
                BatteryAlarmResetRequest batteryAlarmRequest = new();
                BatteryAlarmResetResponse batteryAlarmResponse = await communicator.SendRequestAsync<BatteryAlarmResetResponse, BatteryAlarmResetRequest>(batteryAlarmRequest, -1).ConfigureAwait(false);
                if (batteryAlarmResponse.State != 0 && batteryAlarmResponse.State != 0x02)
                    throw new LockDidNotAcceptCommandException(batteryAlarmRequest, batteryAlarmResponse);
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Restarts the lock, or switches it between Normal and NTG (boot) protocol. The restart is
        /// skipped only when the lock is already in the requested protocol and restartRequired is
        /// false. The method returns the communicator selected after the reconnect, which can be a
        /// different object from the one passed in. Callers must use the return value. Every
        /// failure, including a protocol mismatch after reconnect, is wrapped in
        /// CouldNotResetDeviceException, except LockDidNotReconnectException, which passes through.
        /// </summary>
        public async Task<EcoLockCommunicator?> RestartLockAsync(CommunicationProtocol protocol = CommunicationProtocol.Normal,
            bool restartRequired = true, EcoLockCommunicator? communicator = null, ExecutionTracker? tracker = null)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                if (communicator == null)
                    communicator = CurrentSelectedCommunicator;

                // Read before any request is sent, to decide whether a restart is needed at all.
                CommunicationProtocol currentProtocol = communicator!.Protocol;
                if (!currentProtocol.Equals(protocol) || restartRequired)
                {
                    _logger.LogInformation($"{communicator}: Restart lock into {protocol.ToString()} mode");

                    // Set on the class, not on this instance. It is assigned before the handler is
                    // armed and the reset is sent, so the value is in place by the time the port
                    // reappears.
                    EcoLockCommunicator.NextExpectedProtocol = protocol;

                    // Armed before the reset, so a disconnect cannot arrive before anything is
                    // listening.
                    InitWaitHandler();
                    // The switch picks the request format of the protocol the lock currently uses,
                    // not the target protocol.
                    currentProtocol = communicator.Protocol;

                    switch (currentProtocol)
                    {
                        case CommunicationProtocol.Normal:
                            ResetDeviceRequest resetRequest;
                            // The mode and delay come from the target: "B" with 10 for NTG, and no
                            // mode with 50 for normal.
                            if (protocol == CommunicationProtocol.NTG)
                                resetRequest = new ResetDeviceRequest { Mode = "B", Delay = 10 };
                            else
                                resetRequest = new ResetDeviceRequest { Mode = null, Delay = 50 };

                            ResetDeviceResponse resetResponse = await communicator.SendRequestAsync<ResetDeviceResponse, ResetDeviceRequest>(resetRequest, -1).ConfigureAwait(false);
                            if (resetResponse.State != 0)
                                throw new CouldNotResetDeviceException(resetRequest, resetResponse);
                            break;
                        // In NTG mode, the only request sent is exit-bootloader, whatever the
                        // target. The first byte of the reply must be 0x00 or 0x01.
                        case CommunicationProtocol.NTG:

                            _logger.LogInformation($"{communicator}: Switch to normal mode");
                            EcoLockCommunication.CommunicationNTG.Commands.NTGCommand exitBootloaderRequest = new EcoLockCommunication.CommunicationNTG.Commands.NTGCommand((ushort)EcoLockCommunication.CommunicationNTG.Commands.NTGCommandCodes.ExitBootloader) { };
                            EcoLockCommunication.CommunicationNTG.Commands.NTGCommand ntgResponse = await communicator.SendNtgRequestAsync<EcoLockCommunication.CommunicationNTG.Commands.NTGCommand, EcoLockCommunication.CommunicationNTG.Commands.NTGCommand>(exitBootloaderRequest, -1).ConfigureAwait(false);

                            if (ntgResponse.Data == null || ntgResponse.Data.Length == 0 || (ntgResponse.Data[0] != 0x00 && ntgResponse.Data[0] != 0x01))
                            {
                                throw new CouldNotResetDeviceException(exitBootloaderRequest, ntgResponse);
                            }

                            break;
                        default:
                            throw new CouldNotResetDeviceException("Communicator has no protocol!");
                    }

                    await WaitForLockAsync(tracker).ConfigureAwait(false);
                    // Compares against the communicator selected after the reconnect, which may be
                    // a different object from communicator.
                    if (CurrentSelectedCommunicator!.Protocol != protocol)
                        throw new LockInWrongCommunicationModeException(CurrentSelectedCommunicator.Protocol, protocol);
                }
                else
                {
                    _logger.LogInformation($"{communicator}: Lock does not need to restart (already in{protocol.ToString() ?? string.Empty} mode)");
                }

                // Both branches return the current selection. In the no-restart branch, that is
                // not necessarily the communicator argument.
                return CurrentSelectedCommunicator;
            }
            catch (Exception ex) when (ex is not LockDidNotReconnectException)
            {
                // A failure before WaitForLockAsync would leave the handler subscribed, so it is
                // removed here before the error is wrapped.
                this.EcoLockChanged -= WaitForLockChangeEventHandler;
                _initializedWaitHandler = false;
                throw new CouldNotResetDeviceException("RestartLockAsync failed:", ex);
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Starts a wait cycle. Fresh zero-count semaphores drop any signals left from an earlier
        /// cycle, and the handler is subscribed only once. While the flag is set, calls do nothing,
        /// so WaitForLockAsync can call this again after a caller armed it early without losing
        /// signals already released.
        /// </summary>
        private void InitWaitHandler()
        {
            if (!_initializedWaitHandler)
            {
                _reconnectSemaphore = new SemaphoreSlim(0, 1);
                _disconnectSemaphore = new SemaphoreSlim(0, 1);
                this.EcoLockChanged += WaitForLockChangeEventHandler;
                _initializedWaitHandler = true;
            }
        }

        /// <summary>
        /// Waits in up to three steps for a lock to drop off the bus and come back. First it waits
        /// up to disconnectTimeout for a disconnect; if none comes, it forces the port removal
        /// itself. Then it waits a fixed 4000 ms for a reconnect. If that fails, it polls the ports
        /// manually and waits up to connectionTimeout more. With the defaults the worst case is
        /// 3000 + 4000 + 5000 = 12000 ms before it gives up.
        /// </summary>
        public async Task WaitForLockAsync(ExecutionTracker? tracker = null, int disconnectTimeout = 3000, int connectionTimeout = 5000)
        {
            try
            {
                tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
                _logger.LogInformation($"Wait for lock to disconnect {disconnectTimeout}ms");

                // Does nothing when the caller armed the handler earlier. Otherwise the cycle
                // starts here, and a disconnect that happened before this line is not counted.
                InitWaitHandler();

                Boolean lockDisconnected = false;
                if (await _disconnectSemaphore.WaitAsync(disconnectTimeout).ConfigureAwait(false))
                {
                    lockDisconnected = true;
                }

                // If no disconnect signal arrives in time, the selected port is removed through
                // the manager, and the method goes on to wait for a reconnect anyway.
                if (!lockDisconnected && CurrentSelectedCommunicator != null)
                {
                    _logger.LogDebug($"{CurrentSelectedCommunicator}: Lock did not disconnect, manually disconnect lock");
                    _manager.RemoveSerialPort(CurrentSelectedCommunicator.ComPortName());
                }
                else
                {
                    _logger.LogDebug($"Lock disconnected");
                }

                // The first reconnect wait is fixed at 4000 ms, whatever the parameters are.
                if (!await _reconnectSemaphore.WaitAsync(4000).ConfigureAwait(false))
                {
                    _logger.LogDebug($"Additionally check manually for port changes if lock was to fast");
                    // A manual port scan runs before the second wait, so a port change that was
                    // not reported through events can still produce a signal.
                    this._manager.CheckManuallyForPortChangesAndTriggerEvents();


                    _logger.LogDebug($"Wait for reconnect {connectionTimeout}ms");


                    if (!await _reconnectSemaphore.WaitAsync(connectionTimeout).ConfigureAwait(false))
                    {
                        _logger.LogDebug($"Lock did not reconnect!");
                        // A timeout is not an error while a communicator is still selected: the
                        // lock is read again and the method returns normally. It throws only when
                        // nothing is selected.
                        if (CurrentSelectedCommunicator != null)
                        {
                            _logger.LogDebug($"Lock was still connected");
                            await InitializeCurrentConnectedEcoLock();
                            return;
                        }
                        else
                        {
                            throw new LockDidNotReconnectException();
                        }
                    }
                }

                _logger.LogDebug($"{CurrentSelectedCommunicator}: Lock reconnected");
            }
            finally
            {
                // Every exit, including the early return and any exception, ends the cycle, so the
                // next wait needs InitWaitHandler again.
                this.EcoLockChanged -= WaitForLockChangeEventHandler;
                _initializedWaitHandler = false;
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Reads the selected lock again under the caller's tracker, stores it and raises
        /// EcoLockChanged. While a wait cycle is armed, that event also counts as a reconnect
        /// signal.
        /// </summary>
        private async Task ActualizeCurrentEcoLock(ExecutionTracker tracker)
        {
            tracker = await EnterExecutionAsync(tracker).ConfigureAwait(false);
            try
            {
                EcoLock ecoLock = await ReadLockAsync(this.CurrentSelectedCommunicator, tracker).ConfigureAwait(false);
                this.CurrentEcoLock = ecoLock;
                this.EcoLockChanged?.Invoke(this, new EcoLockChangedEvent(this.CurrentEcoLock));
            }
            finally
            {
                LeaveExecution(tracker);
            }
        }

        /// <summary>
        /// Classifies every event by the current selection alone, not by the event's content: no
        /// selection means disconnect, and a selection means reconnect. The CurrentCount check
        /// keeps Release within the maximum count of 1, which would otherwise throw
        /// SemaphoreFullException.
        /// </summary>
        private void WaitForLockChangeEventHandler(object? o, EcoLockChangedEvent e)
        {
            if (CurrentSelectedCommunicator == null)
            {
                if (_disconnectSemaphore.CurrentCount <= 0)
                {
                    _disconnectSemaphore.Release();
                    return;
                }
            }
            else
            {
                if (_reconnectSemaphore.CurrentCount <= 0)
                {
                    _reconnectSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Finds out the selected lock's protocol, reads the lock in the matching way and announces
        /// it through EcoLockChanged. CurrentSelectedCommunicator must be set before this is
        /// called.
        /// </summary>
        private async Task InitializeCurrentConnectedEcoLock()
        {
            try
            {
                // Runs before Protocol is read below, since the branch depends on it.
                await CurrentSelectedCommunicator.ValidateProtocol().ConfigureAwait(false);
                if (CurrentSelectedCommunicator.Protocol == CommunicationProtocol.NTG)
                {
                    EcoLockCommunication.CommunicationNTG.Commands.NTGDeviceInfo deviceInfo = await ReadDeviceInformationViaNTG(null, new ExecutionTracker()).ConfigureAwait(false);
                    this.UnsupportedLockType = deviceInfo.UnsupportedType(deviceInfo.ArticleNumber);
                    // In NTG mode the cached model is not replaced. Listeners receive a
                    // bootloader-status placeholder together with the device info.
                    EcoLockChanged?.Invoke(this, new EcoLockChangedEvent(new EcoLock(EcoLockStatus.Bootloader), deviceInfo));
                }
                else
                {
                    // The tracker is built with false instead of the default. This read can run
                    // inside WaitForLockAsync, where the caller may already hold the execution
                    // semaphore, and EnterExecutionAsync waits on that semaphore only for trackers
                    // with Block set.
                    EcoLock lockInfo = await ReadLockAsync(null, new ExecutionTracker(false)).ConfigureAwait(false);
                    this.CurrentEcoLock = lockInfo;
                    EcoLockChanged?.Invoke(this, new EcoLockChangedEvent(this.CurrentEcoLock));
                    this.UnsupportedLockType = false;
                }
            }
            catch (LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Exceptions.LockIsInErrorStateException ex)
            {
                // Only the error-state case is absorbed here: the selection and the cache are
                // cleared without raising EcoLockChanged. Any other exception reaches the caller.
                _logger.LogError(ex, $"Lock is in error state");
                this.CurrentEcoLock = null;
                this.CurrentSelectedCommunicator = null;
            }
        }

        /// <summary>
        /// Only the outermost entry of a blocking tracker (depth 0 with Block set) registers the
        /// tracker and waits for the semaphore. Every entry raises the depth, so nested calls on
        /// the same tracker never wait again. A null tracker becomes a new one, which the caller
        /// must hand back to LeaveExecution.
        /// </summary>
        public async Task<ExecutionTracker> EnterExecutionAsync(ExecutionTracker? tracker)
        {
            if (tracker == null)
                tracker = new ExecutionTracker();

            if (tracker.ExecutionDepth == 0 && tracker.Block)
            {
                // The tracker is registered before the wait, so Ready turns false as soon as a
                // call is queued.
                lock (_trackers)
                    _trackers.Add(tracker);
                await _executionSemaphore.WaitAsync().ConfigureAwait(false);
            }

            tracker.ExecutionDepth++;
            return tracker;
        }

        /// <summary>
        /// Mirrors EnterExecutionAsync: each call lowers the depth, and the call that brings a
        /// blocking tracker back to 0 unregisters it and releases the semaphore. Leaves must pair
        /// one to one with enters, or the semaphore is released too early or never.
        /// </summary>
        public void LeaveExecution(ExecutionTracker? tracker)
        {
            tracker!.ExecutionDepth--;
            if (tracker.ExecutionDepth == 0 && tracker.Block)
            {
                lock (_trackers)
                    _trackers.Remove(tracker);
                _executionSemaphore.Release();
            }
        }

        /// <summary>
        /// Runs as async void on port events, so it catches initialization failures itself. An
        /// exception that escaped would not reach the code that raised the event.
        /// </summary>
        private async void SerialPortChangedEventHandler(object? sender, SerialPortChangedEventArgs e)
        {
            switch (e.Type)
            {
                case SerialPortChangedEventArgs.EventType.Connected:
                    _logger.LogInformation($"LORRIVEX device connected - {e.SerialPortClient.ComPortName()}");
                    // Each connect wraps the port client in a new communicator. A set add ignores
                    // one that is equal to a stored entry.
                    _availableCommunicators.Add(new EcoLockCommunicator(e.SerialPortClient, _loggerFactory.CreateLogger<EcoLockCommunicator>()));
                    break;
                case SerialPortChangedEventArgs.EventType.Disconnected:
                    _logger.LogInformation($"LORRIVEX device removed - {e.SerialPortClient.ComPortName()}");
                    // A new communicator is built only to find the stored one by equality, both
                    // for removing it from the set and for the selection check.
                    EcoLockCommunicator communicator = new EcoLockCommunicator(e.SerialPortClient, _loggerFactory.CreateLogger<EcoLockCommunicator>());
                    _availableCommunicators.Remove(communicator);

                    if ((this.CurrentSelectedCommunicator != null) && this.CurrentSelectedCommunicator.Equals(communicator))
                    {
                        this.CurrentSelectedCommunicator = null;
                        this.CurrentEcoLock = null;
                        // The empty event informs listeners of the disconnect. During a wait cycle
                        // it also releases the disconnect semaphore, because the selection is now
                        // null.
                        this.EcoLockChanged?.Invoke(this, new EcoLockChangedEvent());
                    }
                    break;
            }

            // Runs after both event types, so a disconnect of the selected lock immediately
            // promotes another connected communicator if one exists. The set's order decides which
            // one.
            if (this.CurrentSelectedCommunicator == null && this._availableCommunicators.Count > 0)
            {
                this.CurrentSelectedCommunicator = this._availableCommunicators.FirstOrDefault()!;
                try
                {
                    await InitializeCurrentConnectedEcoLock().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // On failure the selection is dropped and the exception is published through
                    // EcoLockChanged. With nothing selected, an armed wait counts that event as a
                    // disconnect.
                    this._logger.LogError(ex, "Initial communication not possible");
                    this.CurrentEcoLock = null;
                    this.CurrentSelectedCommunicator = null;
                    EcoLockChanged?.Invoke(this, new EcoLockChangedEvent(ex));
                }
            }
        }
    }
}
