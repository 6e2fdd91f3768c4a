/*
 * Drives an unattended loop that services one lock after another. It waits for a lock to connect,
 * runs a fixed sequence of firmware, restart, configuration, clock and antenna steps on it, then
 * waits for it to disconnect before the next pass. Each step is an AutoModeTask whose TaskStatus
 * carries over into the next pass when a retry is requested, so steps already Successful are
 * skipped. The loop holds one execution tracker from the lock service for its whole run and parks
 * on semaphores released by the EcoLockChanged handlers or by EndAutoMode. Status changes and step
 * completions are pushed to listeners through AutoModeEventHandler.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;
using LORRIVEX.EcoLockConfigurator.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode
{
    /// <summary>
    /// Holds per-step state that the loop and DoLockUpdateAsync share, so one instance should run
    /// one loop at a time.
    /// </summary>
    public class AutoModeHelper
    {
        private readonly ILogger _logger;
        private readonly EcoLockService _lockService;
        /// <summary>
        /// Cleared only by EndAutoMode; the loop checks it at the top of each pass and again right
        /// after waiting for a connection.
        /// </summary>
        private bool _running;
        private Status _status;
        /// <summary>
        /// Starts empty with a maximum of one, so WaitAsync blocks until LockConnectedEventHandler
        /// or EndAutoMode releases it; EndAutoMode swaps in a fresh instance after the loop exits.
        /// </summary>
        private SemaphoreSlim _connectSemaphore = new SemaphoreSlim(0, 1);
        private SemaphoreSlim _disconnectSemaphore = new SemaphoreSlim(0, 1);
        /// <summary>
        /// Released in the finally of StartAutoModeAsync, which lets EndAutoMode return only after
        /// the loop has left the lock service's execution.
        /// </summary>
        private readonly SemaphoreSlim _autoModeExitSemaphore = new SemaphoreSlim(0, 1);

        public event EventHandler<AutoModeChangedEventArgs> AutoModeEventHandler;
        public bool ShouldRetryUpdate { get; set; }
        public Status Status
        {
            get => _status;
            private set
            {
                // Assigning the current value raises no event, which is why the steps call
                // OnAutoModeChanged() directly when they need a notification without a status
                // change.
                if (value != _status)
                {
                    _status = value;
                    OnAutoModeChanged(_status);
                }
            }
        }
        public bool DisableLockNumberIncreasing { get; set; }
        public int NumberOfRetries { get; set; }
        public TimeZoneInfo SelectedTimeZone { get; set; }

        /// <summary>
        /// Set only through callback; when true at the start of a pass, task statuses are kept
        /// instead of reset.
        /// </summary>
        private bool ShouldRetryFirmwareUpdate { get; set; }

        /// <summary>
        /// Created fresh at the start of each DoLockUpdateAsync and handed to the update calls; its
        /// FirmWareUpdateCounter decides whether the restart step restarts the lock, and it travels
        /// with every change event.
        /// </summary>
        private UpdateResult _currentUpdateResult;

        /// <summary>
        /// Value is what the matching update call receives; the firmware tasks start with an empty
        /// string.
        /// </summary>
        public AutoModeTask FirmwareTask { get; set; } = new AutoModeTask("Firmware Update") { Value = "" };
        public AutoModeTask BleQuinticFirmwareTask { get; set; } = new AutoModeTask("BLE Quintic Firmware Update") { Value = "" };
        public AutoModeTask BleSilabsFirmwareTask { get; set; } = new AutoModeTask("BLE Silabs Firmware Update") { Value = "" };
        public AutoModeTask BleSTM32WBFirmwareTask { get; set; } = new AutoModeTask("BLE STM32WB Firmware Update") { Value = "" };
        public AutoModeTask ReaderFirmwareTask { get; set; } = new AutoModeTask("Reader Firmware Update") { Value = "" };
        public AutoModeTask HIDSEFirmwareTask { get; set; } = new AutoModeTask("HID SE Firmware Update") { Value = "" };
        public AutoModeTask RestartLockTask { get; set; } = new AutoModeTask("Restart Lock after Updates");
        public AutoModeTask ConfigurationUpdateTask { get; set; } = new AutoModeTask("Configuration Update") { Value = null };
        /// <summary>
        /// Value is the lock number written into the configuration; the loop advances it after
        /// successful passes and wraps 65535 back to 1.
        /// </summary>
        public AutoModeTask LockNumberUpdateTask { get; set; } = new AutoModeTask("Lock Number Update") { Value = 1 };
        public AutoModeTask SetDateTimeAdjustmentTask { get; set; } = new AutoModeTask("Set Date and Time") { Value = 1 };
        public AutoModeTask AntennaAdjustmentTask { get; set; } = new AutoModeTask("Start Antenna Adjustment after Disconnecting");


        public List<AutoModeTask> TaskList { get; set; } = new List<AutoModeTask>();


        public AutoModeHelper(ILogger<AutoModeHelper> logger, EcoLockService lockService)
        {
            _logger = logger;
            _lockService = lockService;

            ConfigurationUpdateTask.Value = null;
            // The order of this list is the order ResetStatus walks; the lock number task is not in
            // it, so its state is not reset between locks.
            TaskList.Add(FirmwareTask);
            TaskList.Add(ReaderFirmwareTask);
            TaskList.Add(HIDSEFirmwareTask);
            TaskList.Add(BleQuinticFirmwareTask);
            TaskList.Add(BleSilabsFirmwareTask);
            TaskList.Add(BleSTM32WBFirmwareTask);
            TaskList.Add(RestartLockTask);
            TaskList.Add(ConfigurationUpdateTask);
            TaskList.Add(SetDateTimeAdjustmentTask);
            TaskList.Add(AntennaAdjustmentTask);
        }

        /// <summary>
        /// Handed to retryCallback as the action a caller invokes to request a retry of the failed
        /// pass; the next pass then skips ResetStatus and resumes at the first step that is not
        /// Successful.
        /// </summary>
        private void callback() { ShouldRetryFirmwareUpdate = true; }

        /// <summary>
        /// Runs until EndAutoMode clears _running; retryCallback may be null, in which case a
        /// failed pass is never retried.
        /// </summary>
        public async Task StartAutoModeAsync(Action<Action> retryCallback)
        {
            _logger.LogInformation("Auto Mode started");
            _running = true;
            var tracker = new ExecutionTracker();

            try
            {
                // Entered once for the whole session and left in the finally block, so every step
                // of every pass uses this one tracker.
                await _lockService.EnterExecutionAsync(tracker);
                bool lastRunFailed = false;
                // Used only to number the passes in the log.
                int count = 1;
                while (_running)
                {
                    // Puts the task states back while waiting for the next lock; a pending retry
                    // keeps them.
                    if (!ShouldRetryFirmwareUpdate)
                    {
                        ResetStatus();
                    }

                    // Waits only when no communicator is selected, so a lock that is already
                    // connected is processed immediately.
                    if (_lockService.CurrentSelectedCommunicator == null)
                    {
                        this.Status = Status.Inactive;
                        _logger.LogInformation("Waiting for lock");
                        // The handler detaches itself when it releases; removing it again
                        // afterwards has no effect, and it clears the subscription left behind
                        // when EndAutoMode wakes the wait instead.
                        _lockService.EcoLockChanged += LockConnectedEventHandler;
                        await _connectSemaphore.WaitAsync();
                        _lockService.EcoLockChanged -= LockConnectedEventHandler;
                    }

                    // EndAutoMode releases the connect semaphore to end the wait, so the flag is
                    // checked before any work on a lock begins.
                    if (_running is false)
                    {
                        break;
                    }

                    // Done again after the wait so the newly connected lock starts from reset task
                    // states unless a retry is pending.
                    if (!ShouldRetryFirmwareUpdate)
                    {
                        ResetStatus();
                    }
                    // Consumed here, so one retry request affects only this one pass.
                    ShouldRetryFirmwareUpdate = false;

                    this.Status = Status.Active;

                    try
                    {
                        _logger.LogInformation("Auto mode lock update - " + count++);

                        // Any exception from a step ends the pass; statuses recorded so far stay
                        // on the tasks for a possible retry.
                        await DoLockUpdateAsync(tracker);
                        this.Status = Status.Successful;
                        lastRunFailed = false;
                    }
                    catch
                    {
                        lastRunFailed = true;
                        this.Status = AutoMode.Status.Error;
                        // If the caller invokes callback before the check below, the disconnect
                        // wait is skipped and the next pass starts on the same lock.
                        retryCallback?.Invoke(callback);
                    }


                    // On a retry the loop does not wait for the lock to leave; it goes straight to
                    // the next pass.
                    if (_lockService.CurrentSelectedCommunicator != null && ShouldRetryFirmwareUpdate is false)
                    {
                        _logger.LogInformation("Wait for lock to disconnect");
                        _lockService.EcoLockChanged += LockDisconnectedEventHandler;
                        // Released by LockDisconnectedEventHandler when a change event carries no
                        // lock, or by EndAutoMode.
                        await _disconnectSemaphore.WaitAsync();
                        _lockService.EcoLockChanged -= LockDisconnectedEventHandler;

                        this.Status = Status.Inactive;
                    }


                    // The number advances only after a successful pass with numbering enabled;
                    // DisableLockNumberIncreasing suppresses one pass, since it is cleared just
                    // below.
                    if (lastRunFailed is false && !DisableLockNumberIncreasing && LockNumberUpdateTask.DoTask)
                    {
                        // Example: 65535 or above becomes 1; 41 becomes 42.
                        if (LockNumberUpdateTask.Value >= 0xFFFF)
                        {
                            LockNumberUpdateTask.Value = 1;
                        }
                        else
                        {
                            LockNumberUpdateTask.Value++;
                        }
                    }

                    DisableLockNumberIncreasing = false;
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-lock try, such as from EnterExecutionAsync, end the
                // loop and are written to the console.
                Console.WriteLine(ex.ToString());
            }
            finally
            {
                // The exit semaphore is released on every way out of the loop, so a waiting
                // EndAutoMode can continue.
                _lockService.LeaveExecution(tracker);
                _autoModeExitSemaphore.Release();
            }
        }

        /// <summary>
        /// Runs the steps in a fixed order on the connected lock, skipping any whose TaskStatus is
        /// already Successful, so a retry pass resumes after the steps that finished; an exception
        /// from an Execute call leaves the later steps undone, apart from the configuration step,
        /// which catches its own errors.
        /// </summary>
        async Task DoLockUpdateAsync(ExecutionTracker tracker)
        {
            _currentUpdateResult = new UpdateResult();

            if (FirmwareTask.TaskStatus != Status.Successful)
            {
                // True unless the lock reports delivery condition, and also true when there is no
                // current lock; the update then waits for the site key.
                var waitForSiteKey = _lockService.CurrentEcoLock?.IsLockInDeliveryCondition() is not true;

                try
                {
                    _logger.LogDebug("------------------fw update----------------");
                    // UpdateFirmwareStatus is the progress sink, so a RestartAndWaitForServiceKey
                    // progress switches the overall Status while this runs.
                    await FirmwareTask.Execute(() => _lockService.UpdateFirmwareAsync(new Action<FirmwareUpdateProgress>(UpdateFirmwareStatus), FirmwareTask.Value, waitForSiteKey, null, tracker, _currentUpdateResult)).ConfigureAwait(false);
                    // Status may have moved to WaitingForServiceKey during the update; this puts
                    // it back, and the explicit call below notifies even if it did not change.
                    this.Status = Status.Active;
                    OnAutoModeChanged();
                }
                catch (LockDidNotReconnectException)
                {
                    // Without a site-key wait, a lock that does not reconnect is a real failure
                    // and ends the pass.
                    if (waitForSiteKey is false)
                    {
                        throw;
                    }

                    // With a site-key wait the update counts as done, and the lock gets up to 10
                    // seconds to come back.
                    FirmwareTask.TaskStatus = Status.Successful;

                    _lockService.EcoLockChanged += LockConnectedEventHandler;
                    // WaitAsync with a timeout returns false instead of throwing, so the protocol
                    // check below decides the outcome.
                    await _connectSemaphore.WaitAsync(10000).ConfigureAwait(false);
                    _lockService.EcoLockChanged -= LockConnectedEventHandler;

                    this.Status = Status.Active;

                    // Only a lock that came back in the JSON protocol is accepted; any other
                    // protocol, or no lock, rethrows.
                    if (_lockService.CurrentSelectedCommunicator?.Protocol is not CommunicationProtocol.Normal)
                    {
                        throw;
                    }

                    OnAutoModeChanged();
                }
            }

            // The reader and HID SE steps have no DoTask check here; they are entered whenever not
            // Successful.
            if (ReaderFirmwareTask.TaskStatus != Status.Successful)
            {
                _logger.LogDebug("------------------reader update----------------");

                await ReaderFirmwareTask.Execute(
                    async () => await _lockService.UpdateReaderFirmwareAsync
                                            (new Action<FirmwareUpdateProgress>(ReaderFirmwareTask.DoProgressUpdate),
                                             ReaderFirmwareTask.Value,
                                             null,
                                             tracker,
                                             _currentUpdateResult).ConfigureAwait(false))
                                       .ConfigureAwait(false);

                OnAutoModeChanged();
            }

            if (HIDSEFirmwareTask.TaskStatus != Status.Successful)
            {
                _logger.LogDebug("------------------HID SE update----------------");

                // NotSupported is not Successful, so on a retry pass this block is entered again
                // and the lock is checked again.
                if (_lockService.CurrentEcoLock.HIDSEUpdatePossible)
                {
                    await HIDSEFirmwareTask.Execute(async () => await _lockService.UpdateHIDSEChip(new Action<FirmwareUpdateProgress>(HIDSEFirmwareTask.DoProgressUpdate),
                                                                          HIDSEFirmwareTask.Value,
                                                                          null,
                                                                          tracker,
                                                                          _currentUpdateResult).ConfigureAwait(false))
                                           .ConfigureAwait(false);
                }
                else
                {
                    HIDSEFirmwareTask.TaskStatus = Status.NotSupported;
                }

                OnAutoModeChanged();
            }

            if (BleQuinticFirmwareTask.TaskStatus != Status.Successful)
            {
                _logger.LogDebug("------------------BLE Quintic update----------------");

                // Each of the three BLE blocks matches one chip type; for any lock, the blocks
                // whose type does not match mark their task NotSupported.
                if (_lockService.CurrentEcoLock.BLEChipType == BLEChipType.Quintic)
                {
                    // The same update call serves the STM32WB step below; the chip type check
                    // decides which task runs it.
                    await BleQuinticFirmwareTask.Execute(() => _lockService.UpdateBLEFirmwareAsync(new Action<FirmwareUpdateProgress>(BleQuinticFirmwareTask.DoProgressUpdate),
                                                                                                BleQuinticFirmwareTask.Value,
                                                                                                null,
                                                                                                tracker,
                                                                                                _currentUpdateResult));
                }
                else
                {
                    _logger.LogDebug($"Skip Quintic BLE update, Current EcoLock Ble chip: {_lockService.CurrentEcoLock.BLEChipType} ");
                    BleQuinticFirmwareTask.TaskStatus = Status.NotSupported;
                }

                OnAutoModeChanged();
            }

            if (BleSilabsFirmwareTask.TaskStatus != Status.Successful)
            {
                _logger.LogDebug("------------------BLE Silabs update----------------");

                if (_lockService.CurrentEcoLock.BLEChipType == BLEChipType.Silabs)
                {
                    await BleSilabsFirmwareTask.Execute(() => _lockService.UpdateBLESilabsFirmwareAsync(false,
                                                                                                        new Action<FirmwareUpdateProgress>(BleSilabsFirmwareTask.DoProgressUpdate),
                                                                                                        BleSilabsFirmwareTask.Value,
                                                                                                        null,
                                                                                                        null,
                                                                                                        tracker,
                                                                                                        _currentUpdateResult));
                }
                else
                {
                    _logger.LogDebug($"Skip Silabs BLE update, Current EcoLock Ble chip: {_lockService.CurrentEcoLock.BLEChipType} ");
                    BleSilabsFirmwareTask.TaskStatus = Status.NotSupported;
                }

                OnAutoModeChanged();
            }

            // Unlike the other firmware steps this one also needs DoTask.
            if (BleSTM32WBFirmwareTask.DoTask && BleSTM32WBFirmwareTask.TaskStatus != Status.Successful)
            {
                _logger.LogDebug("------------------BLE STM32WB update----------------");

                if (_lockService.CurrentEcoLock.BLEChipType == BLEChipType.STM32WB)
                {
                    await BleSTM32WBFirmwareTask.Execute(() => _lockService.UpdateBLEFirmwareAsync(new Action<FirmwareUpdateProgress>(BleSTM32WBFirmwareTask.DoProgressUpdate),
                                                                                                BleSTM32WBFirmwareTask.Value,
                                                                                                null,
                                                                                                tracker,
                                                                                                _currentUpdateResult));
                }
                else
                {
                    _logger.LogDebug($"Skip STM32WB BLE update, Current EcoLock Ble chip: {_lockService.CurrentEcoLock.BLEChipType} ");
                    BleSTM32WBFirmwareTask.TaskStatus = Status.NotSupported;
                }

                OnAutoModeChanged();
            }

            if (RestartLockTask.DoTask && RestartLockTask.TaskStatus != Status.Successful)
            {
                // A counter of 0 in the result shared with the update calls marks the step
                // Successful without restarting the lock.
                if (_currentUpdateResult.FirmWareUpdateCounter == 0)
                {
                    // no need for restart
                    RestartLockTask.TaskStatus = Status.Successful;
                }
                else
                {
                    // Recomputed here because the updates above may have changed the lock's state.
                    var waitForSiteKey = _lockService.CurrentEcoLock?.IsLockInDeliveryCondition() is not true;
                    _logger.LogDebug("------------------restart lock after firmware updates----------------");

                    // UpdateFirmwareStatus again serves as progress sink, so restart progress
                    // shows on FirmwareTask and can switch Status to WaitingForServiceKey.
                    await RestartLockTask.Execute(async () => await _lockService.RestartLockAfterFirmwareUpdatesAsync(UpdateFirmwareStatus, waitForSiteKey, null, tracker).ConfigureAwait(false)).ConfigureAwait(false);

                    this.Status = Status.Active;
                }

                OnAutoModeChanged();
            }

            // Errors here are caught and recorded as Error, so a failed configuration write
            // neither fails the pass nor stops the date and antenna steps.
            if (ConfigurationUpdateTask.DoTask && ConfigurationUpdateTask.TaskStatus != Status.Successful)
            {
                try
                {
                    // Only a LockConfiguration value gets its lock number item set; any other
                    // value, including null, is passed on to the write as it stands.
                    var configuration = ConfigurationUpdateTask.Value as LockConfiguration;

                    if (configuration != null)
                    {
                        // With numbering on, the counter value is written; otherwise the lock's
                        // own LockerNumber is written back so the configuration keeps it.
                        if (LockNumberUpdateTask.DoTask)
                        {
                            _logger.LogDebug("------------------config update with lock number ----------------");
                            configuration.GetItem(SpecialProperties.GetLockNumberGroupId, SpecialProperties.GetLockNumberItemId).Value = LockNumberUpdateTask.Value;
                        }
                        else
                        {
                            _logger.LogDebug("------------------config update without lock number ----------------");
                            configuration.GetItem(SpecialProperties.GetLockNumberGroupId, SpecialProperties.GetLockNumberItemId).Value = _lockService.CurrentEcoLock.LockerNumber;
                        }
                    }

                    await ConfigurationUpdateTask.Execute(
                                                        () => _lockService.WriteLockConfigurationAsync(ConfigurationUpdateTask.Value, false, null, tracker));

                    OnAutoModeChanged();
                }
                catch
                {
                    ConfigurationUpdateTask.TaskStatus = Status.Error;
                }
            }

            // Runs whenever not Successful, with no DoTask check here.
            if (SetDateTimeAdjustmentTask.TaskStatus != Status.Successful)
            {
                _logger.LogDebug("------------------ set date time ----------------");

                await SetDateTimeAdjustmentTask.Execute(
                                                       () => _lockService.SetTimeAsync
                                                            (TimeZoneDateHelper.GetCorrectLocalTime(DateTime.Now, SelectedTimeZone), true, null, tracker));

                OnAutoModeChanged();
            }

            // Last step, after the clock is set.
            if (AntennaAdjustmentTask.DoTask && AntennaAdjustmentTask.TaskStatus != Status.Successful)
            {
                _logger.LogDebug("------------------ start antenna adjustment ----------------");

                await AntennaAdjustmentTask.Execute(
                                                    async () => await _lockService.DoAntennaAdjustmentAfterDisconnect(null, tracker).ConfigureAwait(false));

                OnAutoModeChanged();
            }
        }

        /// <summary>
        /// Progress sink for the main firmware and restart steps; every report, of any status, is
        /// forwarded to FirmwareTask's display.
        /// </summary>
        public void UpdateFirmwareStatus(FirmwareUpdateProgress progress)
        {
            if (progress.Status == FirmwareUpdateStatus.RestartAndWaitForServiceKey)
            {
                Status = Status.WaitingForServiceKey;
            }

            FirmwareTask.DoProgressUpdate(progress);
        }

        /// <summary>
        /// Wakes whichever wait the loop is in, then waits for the loop's finally before replacing
        /// the two semaphores so a later StartAutoModeAsync starts with no leftover release. It
        /// should be awaited only while StartAutoModeAsync is running, since only that method
        /// releases the exit semaphore.
        /// </summary>
        public async Task EndAutoMode()
        {
            _running = false;
            _connectSemaphore.Release();
            _disconnectSemaphore.Release();
            await _autoModeExitSemaphore.WaitAsync().ConfigureAwait(false);
            _disconnectSemaphore = new SemaphoreSlim(0, 1);
            _connectSemaphore = new SemaphoreSlim(0, 1);
        }

        /// <summary>
        /// Walks TaskList in order, so tasks not in that list keep their state across locks.
        /// </summary>
        private void ResetStatus()
        {
            foreach (var updatePackage in TaskList)
            {
                updatePackage.ResetTask();
            }
        }

        void OnAutoModeChanged()
        {
            OnAutoModeChanged(this.Status);
        }

        /// <summary>
        /// Builds fresh event args from the current Status, the current lock and the current update
        /// result on each call; with no subscribers nothing happens.
        /// </summary>
        public void OnAutoModeChanged(Status status)
        {
            var eventArgs = new AutoModeChangedEventArgs(this.Status, _lockService.CurrentEcoLock, _currentUpdateResult);
            AutoModeEventHandler?.Invoke(this, eventArgs);
        }

        private void LockConnectedEventHandler(object sender, EcoLockChangedEvent e)
        {
            // Releases only when a communicator is selected, so change events without a lock keep
            // the loop waiting; it detaches itself first, so a second event releases nothing.
            if (_lockService.CurrentSelectedCommunicator is not null)
            {
                _lockService.EcoLockChanged -= LockConnectedEventHandler;
                _connectSemaphore.Release();
            }
        }

        /// <summary>
        /// A change event whose EcoLock is null counts as a disconnect; the handler detaches before
        /// releasing so later events do not release again.
        /// </summary>
        private void LockDisconnectedEventHandler(object sender, EcoLockChangedEvent e)
        {
            if (e.EcoLock is null)
            {
                _lockService.EcoLockChanged -= LockDisconnectedEventHandler;
                _disconnectSemaphore.Release();
            }
        }
    }
}
