/*
 * Backs a lock-mode tab named "Remote" with six user commands: antenna adjustment, setting the
 * time, setting the time zone, resetting the configuration, restarting the lock and resetting the
 * battery alarm. Each public ICommand is built the first time it is read and wraps a private async
 * action plus a can-execute check against the shared EcoLockService. The actions share a pattern:
 * show a dialog through IUIManager, optionally call the lock service with a busy cursor, then
 * clear the cursor and refresh the UI in a finally block. Resetting the configuration also reads
 * the lock configuration back and broadcasts it through IMessenger.
 */
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.Exceptions;
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.Messaging;
using LORRIVEX.EcoLockConfigurator.Messaging.Messages;
using LORRIVEX.EcoLockConfigurator.ViewModel.Common;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.LockMode
{
    /// <summary>
    /// Listed as a lock-mode tab through ILockModeTabEntry and shown under TabName; it keeps no
    /// lock data of its own and reads all state from the lock service at the moment of each check
    /// or call.
    /// </summary>
    public class CommandsTabViewModel : ViewModelBase, ILockModeTabEntry
    {
        /// <summary>
        /// Shared service whose CurrentSelectedCommunicator, Ready and CurrentEcoLock decide both
        /// whether commands are enabled and what the actions act on.
        /// </summary>
        private readonly EcoLockService _lockService;
        private readonly IUIManager _uiManager;
        private readonly ILogger _logger;
        private readonly IMessenger _messenger;
        /// <summary>
        /// Each command field stays null until its property is first read; after that the getter
        /// returns the same instance, so every binding shares one command.
        /// </summary>
        private RelayCommand _adjustAntennaCommand;
        private RelayCommand _setTimeCommand;
        private RelayCommand _setTimeZoneCommand;
        private RelayCommand _resetConfigurationCommand;
        private RelayCommand _restartLockCommand;
        private RelayCommand _resetBatteryAlarmCommand;

        public string TabName => "Remote";

        public ICommand AdjustAntennaCommand
        {
            get
            {
                if (_adjustAntennaCommand == null)
                {
                    // The command parameter is ignored; the action and the check depend only on
                    // the lock service state.
                    _adjustAntennaCommand = new RelayCommand(
                        async (param) => await AdjustAntenna(),
                        (param) => CanAdjustAntennaCommand());
                }
                return _adjustAntennaCommand;
            }
        }

        public ICommand SetTimeCommand
        {
            get
            {
                if (_setTimeCommand == null)
                {
                    _setTimeCommand = new RelayCommand(
                        async (param) => await SetTime(),
                        (param) => CanSetTime());
                }
                return _setTimeCommand;
            }
        }

        public ICommand SetTimeZoneCommand
        {
            get
            {
                if (_setTimeZoneCommand == null)
                {
                    // Uses the same enable rule as SetTimeCommand, since both write the lock
                    // clock.
                    _setTimeZoneCommand = new RelayCommand(
                        async (param) => await SetTimeZone(),
                        (param) => CanSetTime());
                }
                return _setTimeZoneCommand;
            }
        }

        public ICommand ResetConfigurationCommand
        {
            get
            {
                if (_resetConfigurationCommand == null)
                {
                    _resetConfigurationCommand = new RelayCommand(
                        async (param) => await ResetConfiguration(),
                        (param) => CanResetConfiguration());
                }
                return _resetConfigurationCommand;
            }
        }

        public ICommand RestartLockCommand
        {
            get
            {
                if (_restartLockCommand == null)
                {
                    _restartLockCommand = new RelayCommand(
                        async (param) => await RestartLock(),
                        (param) => CanRestartLock());
                }
                return _restartLockCommand;
            }
        }

        public ICommand ResetBatteryAlarmCommand
        {
            get
            {
                if (_resetBatteryAlarmCommand == null)
                {
                    _resetBatteryAlarmCommand = new RelayCommand(
                        async (param) => await ResetBatteryAlarm(),
                        (_) => CanResetBatteryAlarm());
                }
                return _resetBatteryAlarmCommand;
            }
        }

        /// <summary>
        /// With no selected communicator the null-conditional gives null, which never equals G7, so
        /// the command is disabled; it is enabled only for a G7 communicator while the service
        /// reports Ready.
        /// </summary>
        private bool CanAdjustAntennaCommand() =>
            _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.G7 &&
            _lockService.Ready;

        private bool CanSetTime() =>
            _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.G7 &&
            _lockService.Ready;

        /// <summary>
        /// Only stores the dependencies; no command is created and no lock call is made until a
        /// property or action is used.
        /// </summary>
        public CommandsTabViewModel(EcoLockService lockService, IUIManager uIManager, ILogger<CommandsTabViewModel> logger, IMessenger messenger)
        {
            _lockService = lockService;
            _uiManager = uIManager;
            _logger = logger;
            _messenger = messenger;
        }

        #region Reset Battery Alarm

        /// <summary>
        /// Same G7-and-Ready rule as the other tab commands; the confirmation dialog's own check is
        /// looser and needs only a selected communicator.
        /// </summary>
        private bool CanResetBatteryAlarm() =>
            _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.G7 &&
            _lockService.Ready;

        #endregion

        #region RestartLock

        private bool CanRestartLock() =>
            _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.G7 &&
            _lockService.Ready;

        #endregion

        #region ResetConfiguration

        private bool CanResetConfiguration()=>
            _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.G7 &&
            _lockService.Ready;

        #endregion


        #region AdjustAntenna

        private async Task AdjustAntenna()
        {
            // ConfigureAwait(true) resumes on the captured context so the UI calls that follow run
            // where they started; the instruction dialog appears only after the service call has
            // completed.
            await _lockService.DoAntennaAdjustmentAfterDisconnect().ConfigureAwait(true);
            _uiManager.Refresh();
            await _uiManager.ShowMessage(new InformationDialogViewModel()
            {
                Title = "Antenna Adjustment",
                Message = "Please disconnect the lock and close the locker within 5 seconds.",
                OkText = "OK"
            }).ConfigureAwait(false);
        }

        #endregion

        #region SetTimeZone

        private async Task SetTimeZone()
        {
            // Stays false when the dialog is dismissed without OK, so nothing is written to the
            // lock on that path.
            bool updateTime = false;
            DateTime time = DateTime.Now;

            try
            {
                // The dialog's command does nothing; the chosen value is read from OkPressed and
                // SelectedDateTime after the dialog returns.
                DateTimeZoneDialogViewModel dialog = new DateTimeZoneDialogViewModel
                {
                    Title = "Set Time Zone",
                    Message = "Please choose Time Zone:",
                    OkText = "Set",
                    SelectedDateTime = DateTime.Now,
                    CommandToExecute = new RelayCommand(_ => { })
                };
                await _uiManager.ShowMessage(dialog);
                if(dialog.OkPressed)
                {
                    updateTime = true;
                    time = dialog.SelectedDateTime;
                }
                if (updateTime)
                {
                    // The busy cursor covers only the write; if SetTimeAsync throws, the finally
                    // block still clears it and the exception then leaves the method.
                    _uiManager.SetMouseCursorBusy(true);
                    await _lockService.SetTimeAsync(time);
                    _uiManager.SetMouseCursorBusy(false);
                    // The time is read back from the lock so the message shows what the lock
                    // holds, not what was sent.
                    DateTime readTime = await _lockService.ReadDateTimeAsync().ConfigureAwait(true);
                    string message = "Time of lock set to " + readTime.ToString() + ". \n";
                    // The extra line appears only if the local zone uses daylight saving and the
                    // read time falls in it; for example, a read time of 14:00 in summer adds a
                    // line showing 15:00.
                    if (TimeZoneInfo.Local.SupportsDaylightSavingTime && readTime.IsDaylightSavingTime())
                    {
                        message += "Time with daylight saving time is " + readTime.AddHours(1).ToString() + ".";
                    }
                    await _uiManager.ShowMessage(new InformationDialogViewModel()
                    {
                        Title = "Set Time",
                        Message = message,
                        OkText = "OK"
                    }).ConfigureAwait(false);
                }
            }
            finally
            {
                // Runs on every path, including a cancelled dialog, so the cursor is reset and the
                // view refreshed even when the lock was not touched.
                _uiManager.SetMouseCursorBusy(false);
                _uiManager.Refresh();
            }
        }

        #endregion

        #region SetTime

        private async Task SetTime()
        {
            bool updateTime = false;
            DateTime time = DateTime.Now;

            try
            {
                // "Custom Time" is the accept button and "PC Time" the decline button; both
                // commands write to the locals time and updateTime, which are read only after this
                // dialog has returned.
                await _uiManager.ShowMessage(new ConfirmationDialogViewModel()
                {
                    Title = "Set Time",
                    Message = "Which time do you want to use?",
                    AcceptText = "Custom Time",
                    CancelText = "PC Time",
                    CommandToExecuteByDecline = new RelayCommand(async _ =>
                    {
                        // Sent as the PC shows it; SetTimeAsync takes the daylight saving hour off.
                        time = DateTime.Now;
                        // Marks the PC-time choice for the write that follows the dialog.
                        updateTime = true;
                    },
                    (_) => _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.G7 &&
                    _lockService.Ready),
                    CommandToExecute = new RelayCommand(async _ =>
                    {
                        // A nested picker opened from the accept command; only its OK sets the
                        // time, so cancelling it leaves updateTime false.
                        DateTimePickerDialogViewModel dialog = new DateTimePickerDialogViewModel
                        {
                            Title = "Custom Time",
                            Message = "Please choose Date and Time:",
                            OkText = "Set",
                            SelectedDateTime = DateTime.Now,
                            CommandToExecute = new RelayCommand(_ => { }, (_) => _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.G7 &&
                    _lockService.Ready)
                        };
                        await _uiManager.ShowMessage(dialog);

                        if (dialog.OkPressed)
                        {
                            // Taken from the picker only when OK was pressed; otherwise time keeps
                            // its DateTime.Now default but is never sent.
                            time = dialog.SelectedDateTime;
                            updateTime = true;
                        }
                    },
                    (_) => _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.G7 &&
                    _lockService.Ready)
                }).ConfigureAwait(true);

                // From here the steps match SetTimeZone: busy write, read back, and a message with
                // an optional daylight saving line.
                if (updateTime)
                {
                    _uiManager.SetMouseCursorBusy(true);
                    await _lockService.SetTimeAsync(time);
                    _uiManager.SetMouseCursorBusy(false);
                    DateTime readTime = await _lockService.ReadDateTimeAsync().ConfigureAwait(true);
                    string message = "Time of lock set to " + readTime.ToString() + ". \n";
                    if (TimeZoneInfo.Local.SupportsDaylightSavingTime && readTime.IsDaylightSavingTime())
                    {
                        message += "Time with daylight saving time is " + readTime.AddHours(1).ToString() + ".";
                    }
                    await _uiManager.ShowMessage(new InformationDialogViewModel()
                    {
                        Title = "Set Time",
                        Message = message,
                        OkText = "OK"
                    }).ConfigureAwait(false);
                }
            }
            finally
            {
                _uiManager.SetMouseCursorBusy(false);
                _uiManager.Refresh();
            }
        }

        #endregion

        #region ResetConfiguration

        private async Task ResetConfiguration()
        {
            // The reset runs only through the YES command; its check needs just a selected
            // communicator, unlike the G7-and-Ready rule on the tab command.
            await _uiManager.ShowMessage(new ConfirmationDialogViewModel()
            {
                Title = "Reset lock?",
                Message = "Do you really want to reset the lock? Following data will be reseted: Master Cards, Personal Cards, Configuration.",
                AcceptText = "YES",
                CancelText = "NO",
                CommandToExecute = new RelayCommand(async _ =>
                {
                    try
                    {
                        _uiManager.SetMouseCursorBusy(true);
                        // The reset must finish before the configuration is read, so the broadcast
                        // view model reflects the reset lock; if either call throws, no message is
                        // sent and the finally block still restores the cursor.
                        await _lockService.TotalLockReset().ConfigureAwait(true);
                        // The read is keyed by the type of the current lock, so CurrentEcoLock
                        // must be set when the reset is confirmed.
                        ConfigurationViewModel configurationViewModel = new ConfigurationViewModel(await _lockService.ReadLockConfigurationAsync(_lockService.CurrentEcoLock.LockType).ConfigureAwait(true), _lockService, _uiManager);
                        // Receivers must subscribe with the same "globalConfigViewUpdate" token to
                        // get the new configuration.
                        _messenger.Send(new ConfigurationUpdateMessage(configurationViewModel), "globalConfigViewUpdate");

                    }
                    finally
                    {
                        _uiManager.SetMouseCursorBusy(false);
                        _uiManager.Refresh();
                    }
                },
                    (_) => _lockService.CurrentSelectedCommunicator != null)
            }).ConfigureAwait(false);
        }

        #endregion

        #region ResetBatteryAlarm

        private async Task ResetBatteryAlarm()
        {
            await _uiManager.ShowMessage(new ConfirmationDialogViewModel()
            {
                Title = "Reset Battery alarm?",
                Message = "Do you really want to reset the Battery alarm?.",
                AcceptText = "YES",
                CancelText = "NO",
                CommandToExecute = new RelayCommand(async (param) =>
                {
                    try
                    {
                        _uiManager.SetMouseCursorBusy(true);
                        await _lockService.ResetBatteryAlarm().ConfigureAwait(true);
                    }
                    catch (LockDidNotAcceptCommandException e)
                    {
                        _ = e;
                        _uiManager.SetMouseCursorBusy(false);
                        await _uiManager.ShowMessage(new InformationDialogViewModel()
                        {
                            Title = "Reset Battery alarm?",
                            Message = "The firmware of the connected Lock, doesn`t support the reset Battery alarm command from LORRIVEX EcoLockConfigurator",
                            OkText = "OK"
                        }).ConfigureAwait(false);
                    }
                    finally
                    {
                        _uiManager.SetMouseCursorBusy(false);
                        _uiManager.Refresh();
                    }
                },
                    (_) => _lockService.CurrentSelectedCommunicator != null)
            }).ConfigureAwait(false);
        }

        #endregion

        #region RestartLock

        private async Task RestartLock()
        {
            // True unless a current lock exists and reports delivery condition; a null
            // CurrentEcoLock gives null, which is not true, so the service key prompt is shown.
            bool waitForServiceKey = _lockService.CurrentEcoLock?.IsLockInDeliveryCondition() != true;
            try
            {
                if (waitForServiceKey)
                {
                    // The prompt comes before the restart, while the user can still act on it.
                    await _uiManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "Restart lock",
                        Message = "Please provide Service key after restart",
                        OkText = "OK"
                    }).ConfigureAwait(false);
                }
                _uiManager.SetMouseCursorBusy(true);
                await _lockService.RestartLockAsync(CommunicationProtocol.G7, true).ConfigureAwait(true);
            }
            catch (LockDidNotReconnectException)
            {
                // When a service key is expected, a lock that does not reconnect is treated as a
                // normal end; otherwise the exception is rethrown with its original stack.
                if (waitForServiceKey)
                {
                    return;
                }
                throw;
            }
            finally
            {
                // Runs after a normal restart, the swallowed reconnect failure and a rethrow
                // alike.
                _uiManager.SetMouseCursorBusy(false);
                _uiManager.Refresh();
            }
        }

        #endregion
    }
}
