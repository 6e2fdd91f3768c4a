/*
 * Shows and controls one running auto mode session. It wraps the helper's tasks in observable view
 * models and listens to the helper's status events. On each change out of Active it counts a
 * success or an error, keeps the run time from a stopwatch that a 100 ms dispatcher timer samples,
 * and puts a history entry at the top of the list. Export writes the history oldest first, then
 * the selected tasks and any configuration, to CSV. Ending the mode offers to save unsaved history
 * first, then hands off to Parent and resets the counters and history.
 */
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.Persistence;
using LORRIVEX.EcoLockConfigurator.Utils;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.AutoMode
{
    public class ActiveAutoModeViewModel : ViewModelBase, IAutoModeViewModel
    {
        #region private fields

        private readonly ILogger _logger;
        private readonly AutoModeHelper _autoModeHelper;

        private readonly IUIManager _uiManager;

        private readonly RelayCommand _endAutoModeCommand;
        private readonly RelayCommand _exportHistoryCommand;
        private readonly RelayCommand _setNextLockNumberCommand;

        private readonly DispatcherTimer _dispatcherTimer = new();
        private readonly System.Diagnostics.Stopwatch _stopwatch = new();

        /// <summary>
        /// Set to true only after an export succeeds. Any change to History sets it back to false,
        /// so the exit prompt appears only for entries that have not been written.
        /// </summary>
        private bool _historySaved;

        private string? _timePassed;

        /// <summary>
        /// Holds the status from the end of the previous event. The switch compares against it, so
        /// counters and history change only on a real change of status, not on repeated events with
        /// the same status.
        /// </summary>
        private Status _lastHelperStatus;

        private int _successCount;
        private int _errorCount;
        /// <summary>
        /// Event args captured when a run enters Active. They are combined with the final Success
        /// or Error args to build that run's history entry.
        /// </summary>
        private AutoModeChangedEventArgs? _currentArgs;
        /// <summary>
        /// False while Parent.EndAutoMode is awaited. The end command's can-execute reads it, which
        /// blocks a second exit during that await.
        /// </summary>
        private bool _exitAutoModeAllowed = true;
        #endregion private fields

        #region public properties

        /// <summary>
        /// Optional. When it is null no sounds play, and exit only resets local state.
        /// </summary>
        public AutoModeViewModel? Parent { get; set; } = null;


        public ObservableCollection<AutoModeTaskViewModel> TaskList { get; } = [];
        public ObservableCollection<HistoryViewModel> History { get; } = [];

        public System.Windows.Input.ICommand EndAutoModeCommand => _endAutoModeCommand;
        public System.Windows.Input.ICommand ExportHistoryCommand => _exportHistoryCommand;
        public System.Windows.Input.ICommand SetNextLockNumberCommand => _setNextLockNumberCommand;

        public AutoModeTaskViewModel UpdateLockNumberTask { get; }

        /// <summary>
        /// Wraps to 1 at the 16-bit limit. For example, a Value of 41 gives 42, and a Value of
        /// 65535 gives 1.
        /// </summary>
        public int NextLockNumber
        {
            get
            {
                return UpdateLockNumberTask.Value >= 0xFFFF ? 1 : (int)(UpdateLockNumberTask.Value + 1);
            }
        }

        /// <summary>
        /// Read live from the helper with no backing field, so AutoModeStatusChanged must raise
        /// PropertyChanged for it by hand.
        /// </summary>
        public Status Status => _autoModeHelper.Status;

        public int SuccessCount
        {
            get => _successCount;
            set
            {
                if (_successCount != value)
                {
                    _successCount = value;
                    OnPropertyChanged(nameof(SuccessCount));
                }
            }
        }
        public int ErrorCount
        {
            get => _errorCount;
            set
            {
                if (_errorCount != value)
                {
                    _errorCount = value;
                    OnPropertyChanged(nameof(ErrorCount));
                }
            }
        }

        /// <summary>
        /// Written as "mm:ss" by the timer tick while a run is being timed, and set to "0" when the
        /// helper goes Inactive.
        /// </summary>
        public string? TimePassed
        {
            get => _timePassed;
            private set
            {
                if (_timePassed != value)
                {
                    _timePassed = value;
                    OnPropertyChanged(nameof(TimePassed));
                }
            }
        }
        #endregion public properties

        /// <summary>
        /// The timer starts here and keeps ticking every 100 ms, but it only changes TimePassed
        /// while the stopwatch runs. The task wrappers are built once from the helper's list as it
        /// stands at construction.
        /// </summary>
        public ActiveAutoModeViewModel(ILogger<ActiveAutoModeViewModel> logger, AutoModeHelper autoModeHelper, IUIManager uIManager)
        {
            _logger = logger;
            _autoModeHelper = autoModeHelper;
            _uiManager = uIManager;
            _dispatcherTimer.Tick += StopwatchTick;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            _dispatcherTimer.Start();

            History.CollectionChanged += HistoryChanged;

            foreach (var item in _autoModeHelper.TaskList)
            {
                TaskList.Add(new(item));
            }

            UpdateLockNumberTask = new(_autoModeHelper.LockNumberUpdateTask);

            UpdateLockNumberTask.PropertyChanged += UpdateLockNumberTask_PropertyChanged;

            _autoModeHelper.AutoModeEventHandler += AutoModeStatusChanged;
            _endAutoModeCommand = new(_ => EndAutoMode(), _ => _exitAutoModeAllowed);
            _exportHistoryCommand = new(_ => ExportHistory(), _ => History.Count > 0);
            // A lock number may be set only in Inactive, Success or Error. Active and Stopped
            // disable the command.
            _setNextLockNumberCommand = new(_ => SetLockNumber(), _ => Status == Status.Inactive || Status == Status.Success || Status == Status.Error);

        }

        /// <summary>
        /// Passes changes of the wrapped Value on, so a bound NextLockNumber refreshes when the
        /// lock number changes.
        /// </summary>
        private void UpdateLockNumberTask_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AutoModeTaskViewModel.Value))
            {
                OnPropertyChanged(nameof(NextLockNumber));
            }
        }


        private void HistoryChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            _historySaved = false;
        }

        /// <summary>
        /// Opens an input dialog prefilled with the current lock number. The validation accepts
        /// only integers from 1 through 65535, and only while the status allows it. On OK the
        /// number is written to the helper's lock number task.
        /// </summary>
        private async Task SetLockNumber()
        {
            InputDialogViewModel inputDialog = new InputDialogViewModel
            {
                Title = "Lock Number",
                InputText = UpdateLockNumberTask.Value.ToString(),
                OkText = "Set",
                ValidationFunction = (string? value) =>
                {
                    if (!int.TryParse(value, out int lockNumber))
                    {
                        return $"Please insert number:";
                    }
                    else if (lockNumber < 1 || lockNumber > 0xFFFF)
                    {
                        return "Number has to be between 0 and 65.535";
                    }
                    else if (Status != Status.Inactive && Status != Status.Success && Status != Status.Error)
                    {
                        return "Lock update active";
                    }
                    return null;
                }
            };
            await _uiManager.ShowMessage(inputDialog);
            if (inputDialog.OkPressed && !string.IsNullOrEmpty(inputDialog.InputText))
            {
                var lockNumber = int.Parse(inputDialog.InputText);
                // Only after a successful run does it also set the helper's
                // DisableLockNumberIncreasing flag. In Inactive or Error the value alone is
                // written.
                if (Status == Status.Success)
                {
                    _autoModeHelper.DisableLockNumberIncreasing = true;
                }
                _autoModeHelper.LockNumberUpdateTask.Value = lockNumber;
            }
        }

        #region Auto Mode Methods

        /// <summary>
        /// Raises the status and next number changes and refreshes the UI first, then acts on the
        /// change from _lastHelperStatus to the current status.
        /// </summary>
        void AutoModeStatusChanged(object? sender, AutoModeChangedEventArgs args)
        {
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(NextLockNumber));
            _uiManager.Refresh();
            switch (_autoModeHelper.Status)
            {
                case Status.Active:
                    // Restarts the timer and captures the args only when entering Active from an
                    // idle or finished state. Repeated Active events within one run change
                    // neither.
                    if (_lastHelperStatus == Status.Inactive || _lastHelperStatus == Status.Error || _lastHelperStatus == Status.Success)
                    {
                        _stopwatch.Restart();
                        _currentArgs = args;
                    }
                    break;
                case Status.Success:
                    // Counted only when coming straight from Active. Active then Success adds one
                    // success and one history entry, and a second Success event does nothing
                    // because the last status is now Success.
                    if (_lastHelperStatus == Status.Active)
                    {
                        _stopwatch.Stop();
                        if (Parent?.DoSound == true)
                        {
                            // Four rising tones of 200 ms each. Console.Beep is synchronous, so
                            // the handler waits about 800 ms before counting.
                            Console.Beep(frequency: 2000, duration: 200);
                            Console.Beep(frequency: 2700, duration: 200);
                            Console.Beep(frequency: 3200, duration: 200);
                            Console.Beep(frequency: 4000, duration: 200);
                        }

                        SuccessCount++;
                        // If no Active args were captured, the final args are used on their own.
                        AddCurrentTasksToHistory(_stopwatch.Elapsed, _currentArgs is not null ? new AutoModeChangedEventArgs(_currentArgs, args) : args);
                    }
                    break;
                case Status.Error:
                    // Unlike Success, Error stops the stopwatch whatever the previous status was.
                    _stopwatch.Stop();
                    if (_lastHelperStatus == Status.Active)
                    {
                        if (Parent?.DoSound == true)
                        {
                            Console.Beep(frequency: 3500, duration: 200);
                            Console.Beep(frequency: 2200, duration: 200);
                            Console.Beep(frequency: 150, duration: 200);
                            Console.Beep(frequency: 500, duration: 200);
                        }
                        ErrorCount++;
                        AddCurrentTasksToHistory(_stopwatch.Elapsed, new AutoModeChangedEventArgs(_currentArgs, args));
                    }
                    break;
                case Status.Inactive:
                    _stopwatch.Stop();
                    TimePassed = "0";
                    break;
                // Leaves the timer and counters untouched. Because the last status still becomes
                // Stopped, a later Success or Error is counted only if Active comes first.
                case Status.Stopped:
                    break;
            }
            // Stored after the switch so the next event compares against this one.
            _lastHelperStatus = _autoModeHelper.Status;
        }

        /// <summary>
        /// Takes only the minutes and seconds parts, so 75 seconds becomes "01:15".
        /// Dispatcher.Invoke runs the insert on the application's UI thread, where the bound
        /// collection must change, and waits for it. Index 0 keeps the newest entry first.
        /// </summary>
        private void AddCurrentTasksToHistory(TimeSpan timeNeeded, AutoModeChangedEventArgs args)
        {
            var historyModel = new HistoryViewModel(args)
            {
                TimeNeeded = string.Format("{0:00}:{1:00}", timeNeeded.Minutes, timeNeeded.Seconds),
                Time = DateTime.Now
            };

            Application.Current.Dispatcher.Invoke(() => History.Insert(0, historyModel));
        }

        /// <summary>
        /// Prompts only when there are entries not yet exported. Save exports and exits only if the
        /// export returns true, so cancelling the file picker or a failed write keeps auto mode
        /// open. Don't save exits at once.
        /// </summary>
        private async void EndAutoMode()
        {
            if (!_historySaved && History.Count > 0)
            {
                await _uiManager.ShowMessage(new ConfirmationDialogViewModel()
                {
                    Title = "Confirmation",
                    Message = "Do you want to save history before exit?",
                    AcceptText = "Save",
                    CancelText = "Don't save",
                    CommandToExecuteByDecline = new RelayCommand(_ => { ExitAutoMode(); }),
                    CommandToExecute = new RelayCommand(async _ =>
                    {
                        var result = await ExportHistory();
                        if (result)
                        {
                            ExitAutoMode();
                        }
                    })
                });
            }
            else
            {
                ExitAutoMode();
            }
        }

        /// <summary>
        /// Disables the end command while the parent ends the mode, then enables it again and
        /// clears the counters and history. Clearing fires HistoryChanged, but with no entries left
        /// the next exit will not prompt.
        /// </summary>
        async void ExitAutoMode()
        {
            _logger.LogDebug("Exit auto mode");
            _exitAutoModeAllowed = false;
            await (Parent?.EndAutoMode() ?? System.Threading.Tasks.Task.CompletedTask);
            _exitAutoModeAllowed = true;

            SuccessCount = 0;
            ErrorCount = 0;
            History.Clear();
        }

        /// <summary>
        /// Returns false when no file is chosen or the write throws. It returns true only after
        /// writing the file and marking the history as saved.
        /// </summary>
        async Task<bool> ExportHistory()
        {
            _logger.LogDebug("Export button pressed");
            if (_uiManager.SelectFileToSave(CSVFileWriter.CSVFILTER, FileNameProvider.GetExportFileName("AutoConfiguration_")) is string path)
            {
                try
                {
                    // History is kept newest first. This reversed copy writes the oldest entry
                    // first and leaves the bound collection unchanged.
                    var entriesReversed = History.ToList();
                    entriesReversed.Reverse();
                    string saveString = CSVFileWriter.GetCSVString(entriesReversed, true, true);
                    saveString += "\r\n";
                    saveString += CSVFileWriter.GetCSVStringFromValues(["Selected Tasks", "Value"]);
                    LockConfiguration? configuration = null;
                    foreach (var item in TaskList)
                    {
                        if (item.DoTask)
                        {
                            // A null value writes the name only. A configuration writes its
                            // description and is kept for the detailed section below, the last one
                            // found winning. Firmware parameters write their version. Any other
                            // value writes its ToString.
                            switch (item.Value)
                            {
                                case null:
                                    {
                                        saveString += CSVFileWriter.GetCSVStringFromValues([item.Name]);
                                        break;
                                    }
                                case LockConfiguration:
                                    {
                                        saveString += CSVFileWriter.GetCSVStringFromValues(["Configuration name:", (item.Value as LockConfiguration)!.ConfigurationDescription]);
                                        configuration = item.Value as LockConfiguration;
                                        break;
                                    }
                                case FirmwareUpdateParameters:
                                    {
                                        saveString += CSVFileWriter.GetCSVStringFromValues([item.Name, (item.Value as FirmwareUpdateParameters)!.FwVersion]);
                                        break;
                                    }
                                default:
                                    {
                                        saveString += CSVFileWriter.GetCSVStringFromValues([item.Name, item.Value.ToString()]);
                                        break;
                                    }
                            }
                        }
                        else if (!item.DoTask && item.Name == "Set Date and Time")
                        {
                            saveString += CSVFileWriter.GetCSVStringFromValues([item.Name, item.Value.ToString()]);
                        }
                    }

                    if (configuration is not null)
                    {
                        saveString += "\r\n";
                        // Keeps the writable items and drops only the lock number item, which is
                        // the one whose group id sequence and item id both match.
                        var values = configuration.GetAllConfigurationItems().Where(x => !x.ReadOnly && (!Enumerable.SequenceEqual(x.GroupId, SpecialProperties.GetLockNumberGroupId) || x.ItemId != SpecialProperties.GetLockNumberItemId));
                        saveString += CSVFileWriter.GetCSVStringFromValues(["Configuration"]);
                        foreach (var item in values)
                        {
                            saveString += CSVFileWriter.GetCSVStringFromValues([item.Name, item.Value.ToString()]);
                        }
                    }

                    await CSVFileWriter.WriteCSVString(path, saveString);
                    _historySaved = true;
                    return true;
                }
                catch (Exception e)
                {
                    _logger.LogInformation(e, "Error while exporting history to CSV file");
                    await _uiManager.ShowMessage(new InformationDialogViewModel()
                    {
                        Title = "File Error",
                        Message = "Can't access " + path,
                        OkText = "OK"
                    }).ConfigureAwait(false);
                }
                finally
                {
                    // Runs on both the success and the failure paths, so the cursor is reset
                    // either way.
                    _uiManager.SetMouseCursorBusy(false);
                }
            }
            return false;
        }
        #endregion //Auto Mode Methods

        /// <summary>
        /// Runs every 100 ms. After the stopwatch stops, TimePassed keeps the last run time until a
        /// restart or the next Inactive.
        /// </summary>
        private void StopwatchTick(object? sender, EventArgs e)
        {
            if (_stopwatch.IsRunning)
            {
                TimeSpan elapsed = _stopwatch.Elapsed;
                TimePassed = string.Format("{0:00}:{1:00}", elapsed.Minutes, elapsed.Seconds);
            }
        }

    }
}
