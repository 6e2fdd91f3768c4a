/*
 * Hosts the lock-mode Configuration tab. It reads a configuration from a USB-connected lock,
 * imports and exports configuration files, and writes the edited configuration back to the lock,
 * optionally with personal card data and a lock time. New or changed configurations are not
 * assigned directly; they are sent as a ConfigurationUpdateMessage on the "globalConfigViewUpdate"
 * token, which this instance also registers for, and ConfigurationUpdateMessageReceiver then swaps
 * the current configuration view model. Swapping the configuration moves the tree selection
 * handlers from the old group tree to the new one and restores the selected group by id. A
 * one-second DispatcherTimer, started and stopped through SetTime and ResetTime, keeps the shown
 * date time either following the clock or advancing a user-picked value.
 */
using LORRIVEX.EcoLockConfigurator.ViewModel.Install.Lock;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.Exceptions;
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.Messaging;
using LORRIVEX.EcoLockConfigurator.Messaging.Messages;
using LORRIVEX.EcoLockConfigurator.Persistence;
using LORRIVEX.EcoLockConfigurator.Persistence.Exceptions;
using LORRIVEX.EcoLockConfigurator.Utils;
using LORRIVEX.EcoLockConfigurator.ViewModel.Common;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;
using Microsoft.Extensions.Logging;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.LockMode
{
    /// <summary>
    /// ViewModel for the Configuration Tab of the LockMode
    /// </summary>
    public class ConfigurationTabViewModel : ViewModelBase, ILockModeTabEntry
    {
        private readonly ILogger<ConfigurationTabViewModel> _logger;

        /// <summary>
        /// Services injected by the constructor. _lockService is the source of the connected lock
        /// and its configuration, and _messenger carries configuration updates to and from this
        /// tab.
        /// </summary>
        private readonly IUIManager _uIManager;
        private readonly IMessenger _messenger;
        private readonly ConfigFileImportExport _configFileImportExport;
        private readonly EcoLockService _lockService;

        /// <summary>
        /// Backing field for CurrentConfigurationViewModel. It can be null when no configuration is
        /// loaded, or when a lock of another type was connected, and the command guards check for
        /// that.
        /// </summary>
        private ConfigurationViewModel _currentConfigurationViewModel;
        private PersonalCardDataViewModel _currentCardsViewModel;
        private ConfigurationPropertyGroupViewModel _currentSelectedGroup;
        /// <inheritdoc />
        public string TabName { get { return "Configuration"; } }

        /// <summary>
        /// Starts as the machine's local zone, and ResetTime sets it back to that zone. ConvertTime
        /// also falls back to the local zone if the value becomes null.
        /// </summary>
        private TimeZoneInfo _selectedTimeZone = TimeZoneInfo.Local;

        /// <summary>
        ///  Time Zones for dropdown
        /// </summary>
        public ObservableCollection<TimeZoneInfo> TimeZones { get; } = new ObservableCollection<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones());

        /// <summary>
        /// When true, each timer tick copies DateTime.Now into SelectedDateTime. When false, each
        /// tick only advances the custom value that the user picked.
        /// </summary>
        private bool _isAutoTimeEnabled = true;

        /// <summary>
        /// arg for auto time enabling
        /// </summary>
        public bool IsAutoTimeEnabled { 
            get
            {
                return _isAutoTimeEnabled;
            }
            set
            {
                _isAutoTimeEnabled = value;
                OnPropertyChanged(nameof(IsAutoTimeEnabled));
            } 
        }

        /// <summary>
        /// ResetTime sets this to true, and CustomizeTime sets it to false when the dialog's OK is
        /// pressed. The setter raises a notification only on a real change.
        /// </summary>
        private bool _isCustomTimeActive = true;

        /// <summary>
        /// indicates if user is customizing date time
        /// </summary>
        public bool IsCustomTimeActive
        {
            get
            {
                return _isCustomTimeActive;
            }
            set
            {
                if (value != _isCustomTimeActive)
                {
                    _isCustomTimeActive = value;
                    OnPropertyChanged(nameof(IsCustomTimeActive));
                }
            }
        }

        /// <summary>
        /// Backing field for OnetoOneCopy. When it is true, reads fetch personal locker cards and
        /// writes send the card deck to the lock.
        /// </summary>
        private bool _oneToOneCopy = false;

        /// <summary>
        /// Backing field for SetTime. When it is true, WriteConfigurationAsync also sets the lock
        /// clock from _selectedDateTime and reads the time back.
        /// </summary>
        private bool _setTime = false;

        /// <summary>
        /// variable used to indicate if lock time should be set when components is opened
        /// </summary>
        public bool SetTime
        {
            get { return _setTime; }
            set
            {
                if (_setTime != value)
                {
                    _setTime = value;
                    // The field is assigned before ResetTime runs, so ResetTime starts or stops
                    // the timer based on the new value. ResetTime contains no await, so the
                    // discarded task has already finished when this line returns.
                    _ = ResetTime();
                    OnPropertyChanged(nameof(SetTime));
                }
            }
        }

        /// <summary>
        /// Read time from system and select back to not customize mode
        /// </summary>
        /// <returns></returns>
        private async Task ResetTime()
        {
            // Assigning the local zone goes through the setter, which calls ConvertTime only if
            // the zone actually changed.
            SelectedTimeZone = TimeZoneInfo.Local;
            IsCustomTimeActive = true;
            var now = TimeZoneDateHelper.GetCorrectLocalTime(DateTime.Now, SelectedTimeZone);
            // These writes go straight to the fields, bypassing the SelectedDateTime and
            // DateTimeString setters, so no change notification is raised for them here.
            _selectedDateTime = now;
            _dateTimeString = now.ToString();
            IsAutoTimeEnabled = true;

            // A running timer is always stopped and replaced, rather than reused, so at most one
            // tick handler keeps updating the time.
            if (SetTime)
            {
                if (_timer == null)
                {
                    // StartTimerForDateTimePickUpSync has no await and runs synchronously, so
                    // _timer has already been assigned when Start is called on the next line.
                    _ = StartTimerForDateTimePickUpSync();
                    _timer.Start();
                }
                else
                {
                    _timer.Stop();
                    _timer = null;
                    _ = StartTimerForDateTimePickUpSync();
                    _timer.Start();
                }
            } else {
                // When SetTime is off, the timer is stopped and dropped, so the shown time stops
                // moving.
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer = null;
                }
            }
        }

        /// <summary>
        /// selected time from datepicker
        /// </summary>
        public DateTime SelectedDateTime
        {
            get
            {
                return _selectedDateTime;
            }
            set
            {
                // Every assignment also rewrites DateTimeString, so the text display follows both
                // the timer ticks and the values picked in the dialog.
                _selectedDateTime = value;
                DateTimeString = value.ToString();
                OnPropertyChanged(nameof(SelectedDateTime));
            }
        }

        /// <summary>
        /// String of Time (Including AM/PM/) for use in more complete date time display
        /// </summary>
        public string DateTimeString
        {
            get
            {
                return _dateTimeString;
            }
            set
            {
                _dateTimeString = value.ToString();
                OnPropertyChanged(nameof(DateTimeString));

            }
        }

        /// <summary>
        /// selected prop from timezone dropdown
        /// </summary>
        public TimeZoneInfo SelectedTimeZone
        {
            get
            {
                return _selectedTimeZone;
            }
            set
            {
                // ConvertTime runs after the zone changes, so the displayed time is re-expressed
                // in the newly chosen zone.
                if (_selectedTimeZone != value)
                {
                    _selectedTimeZone = value;
                    OnPropertyChanged(nameof(SelectedTimeZone));
                    ConvertTime();
                }
            }
        }

        /// <summary>
        /// indicates of the lock setting should be onetoone copy
        /// </summary>
        public bool OnetoOneCopy
        { 
            get 
            { 
                return _oneToOneCopy;
            }
            set
            {
                if (_oneToOneCopy != value)
                {
                    // The cards view is shown or hidden together with the flag. The constructor
                    // creates CurrentPersonalCardsDataViewModel, so it exists whenever this setter
                    // runs.
                    this.CurrentPersonalCardsDataViewModel.ShowPersonalCardsView = value;
                    _oneToOneCopy = value;
                    OnPropertyChanged(nameof(OnetoOneCopy));
                }
            }
        }

        /// <summary>
        /// gathering data if its personal lock
        /// </summary>
        private bool _personalLockerMode;

        /// <summary>
        /// Property for checking if personal mode is on
        /// </summary>
        public bool PersonalLockerMode
        {
            // Set from the connected lock's mode string in EcoLockChangedEventHandler, and false
            // when no lock is present.
            get { return _personalLockerMode; }
            set
            {
                if (_personalLockerMode != value)
                {
                    _personalLockerMode = value;
                    OnPropertyChanged(nameof(PersonalLockerMode));
                }
            }
        }


        private RelayCommand _readConfigCommand;

        private RelayCommand _writeConfigCommand;

        private RelayCommand _saveLoadConfigurationCommand;

        private RelayCommand _exportConfigurationCommand;

        private RelayCommand _importConfigurationCommand;

        private RelayCommand _customizeTimeCommand;

        private RelayCommand _resetTimeCommand;

        /// <summary>
        /// Is called to read/refresh the current lock connected to the computer.
        /// </summary>
        public ICommand ReadConfigCommand
        {
            get
            {
                // Each command is created lazily on first access and then cached, so the view
                // always binds to the same instance, whose CanExecute is evaluated through the Can
                // methods below.
                if (_readConfigCommand == null)
                {
                    // Enabled only while CanReadConfiguration is true, that is, while a USB
                    // communicator is selected and the lock service reports ready.
                    _readConfigCommand = new RelayCommand(
                        async (param) => await ReadConfigurationAsync(),
                        (param) => CanReadConfiguration()
                    );

                    return _readConfigCommand;
                }
                else
                    return _readConfigCommand;
            }
        }

        public ICommand ResetTimeCommand
        {
            get
            {
                if (_resetTimeCommand == null)
                {
                    // Always enabled; it puts the time fields back to the system clock in the
                    // local zone and re-applies the timer state for SetTime.
                    _resetTimeCommand = new RelayCommand(
                        async (param) => await ResetTime(),
                        (param) => true
                    );

                    return _resetTimeCommand;
                }
                else
                    return _resetTimeCommand;
            }
        }

        public ICommand CustomizeTimeCommand
        {
            get
            {
                if (_customizeTimeCommand == null)
                {
                    // CanCustomizeCommand always returns true, so this command is never disabled.
                    _customizeTimeCommand = new RelayCommand(
                        async (param) => await CustomizeTime(),
                        (param) => CanCustomizeCommand()
                    );

                    return _customizeTimeCommand;
                }
                else
                    return _customizeTimeCommand;
            }
        }

        private bool CanCustomizeCommand()
        {
            return true;
        }


        private async Task CustomizeTime()
        {
            // The dialog starts at the current system time. Its command does nothing, and the
            // result is read from OkPressed and SelectedDateTime after the dialog closes.
            var dialog = new DateTimePickerDialogViewModel()
            {
                Title = "Custom Time",
                Message = "Please choose Date and Time:",
                OkText = "Set",
                SelectedDateTime = DateTime.Now,
                CommandToExecute = new RelayCommand((_) => { return; }),
            };

            // Awaited so that the OK state and the picked time are read only after the user closes
            // the dialog.
            await _uIManager.ShowMessage(dialog);

            // Accepting switches to manual time: IsAutoTimeEnabled false makes the timer advance
            // the picked value one second per tick instead of overwriting it with the clock.
            if (dialog.OkPressed)
            {
                IsCustomTimeActive = false;
                IsAutoTimeEnabled = false;
                SelectedDateTime = dialog.SelectedDateTime;
            }
            else
            {
                // On cancel the tab stays on, or goes back to, following the system clock, and the
                // previously picked value is left as it is.
                IsAutoTimeEnabled = true;
            }
        }

        /// <summary>
        /// Is called to write a new configuration to the current lock connected to the computer.
        /// </summary>
        public ICommand WriteConfigCommand
        {
            get
            {
                if (_writeConfigCommand == null)
                {
                    _writeConfigCommand = new RelayCommand(
                        async (param) => await WriteConfigurationAsync(),
                        (param) => CanWriteConfiguration()
                    );

                    return _writeConfigCommand;
                }
                else
                    return _writeConfigCommand;
            }
        }

        /// <summary>
        /// Is called to laod an existing configuration for this lock mode.
        /// </summary>
        public ICommand SaveLoadConfigurationCommand
        {
            get
            {
                if (_saveLoadConfigurationCommand == null)
                {
                    // Always enabled; runs SaveLoadConfiguration, which only changes the
                    // navigation state.
                    _saveLoadConfigurationCommand = new RelayCommand(
                        (param) => SaveLoadConfiguration(),
                        (param) => true
                    );
                }
                return _saveLoadConfigurationCommand;
            }
        }

        /// <summary>
        /// Is called to import a configuration for this lock mode.
        /// </summary>
        public ICommand ImportConfigurationCommand
        {
            get
            {
                if (_importConfigurationCommand == null)
                {
                    // Always enabled; the async void wrapper ImportConfiguration lets the
                    // RelayCommand's synchronous action start the awaited import.
                    _importConfigurationCommand = new RelayCommand(
                        (param) => ImportConfiguration(),
                        (param) => true
                    );
                }
                return _importConfigurationCommand;
            }
        }

        /// <summary>
        /// Is called to export the current configuration.
        /// </summary>
        public ICommand ExportConfigurationCommand
        {
            get
            {
                if (_exportConfigurationCommand == null)
                {
                    // Enabled only when a configuration is loaded and it has no validation error.
                    _exportConfigurationCommand = new RelayCommand(
                        (_) => ExportConfiguration(),
                        (_) => CanExportConfiguration()
                    );
                }
                return _exportConfigurationCommand;
            }
        }

        private bool CanReadConfiguration()
        {
            // The null-conditional gives null when no communicator is selected, which never equals
            // USB, so reading is disabled in that case.
            return _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.USB && _lockService.Ready;
        }

        private bool CanExportConfiguration()
        {
            // The null check comes first, so Error is read only when a configuration exists.
            return CurrentConfigurationViewModel != null && !CurrentConfigurationViewModel.Error;
        }

        private bool CanWriteConfiguration()
        {
            // Combines the read condition with the export condition: a USB-ready lock plus a
            // loaded configuration without errors.
            return _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.USB && _lockService.Ready && _currentConfigurationViewModel != null && !CurrentConfigurationViewModel.Error;
        }

        /// <summary>
        /// currently selected property group in view
        /// </summary>
        public ConfigurationPropertyGroupViewModel CurrentSelectedConfigurationGroup
        {
            get
            {
                return _currentSelectedGroup;
            }
            set
            {
                if (value != _currentSelectedGroup)
                {
                    _currentSelectedGroup = value;
                    OnPropertyChanged(nameof(CurrentSelectedConfigurationGroup));
                }
            }
        }

        /// <summary>
        /// The viewmodel for the current lock configuration.
        /// </summary>
        public ConfigurationViewModel CurrentConfigurationViewModel {
            get {
                return _currentConfigurationViewModel;
            }
            set {
                // Assigning the same instance returns early, so handlers are not detached and
                // reattached and the selection is left untouched.
                if (ReferenceEquals(_currentConfigurationViewModel, value))
                {
                    return;
                }

                // The group selected in the old configuration is captured before the swap, so its
                // GroupId can be looked up in the new configuration.
                ConfigurationPropertyGroupViewModel selectedCategory = CurrentSelectedConfigurationGroup;
                // Handlers move from the old tree to the new one, so selection changes in a
                // discarded configuration no longer update this tab.
                RemoveConfigEventHandlerForChanges(_currentConfigurationViewModel);
                AddConfigEventHandlerForChanges(value);
                _currentConfigurationViewModel = value;
                OnPropertyChanged(nameof(CurrentConfigurationViewModel));


                // With no previous selection, the first child of the first top-level group is
                // chosen. For example, in a tree A(A1, A2), B(B1), A1 is selected. The chain gives
                // null if either level is empty.
                if (CurrentSelectedConfigurationGroup == null || selectedCategory == null)
                    CurrentSelectedConfigurationGroup = _currentConfigurationViewModel?.PropertyGroupViewModels.FirstOrDefault()?.PropertyGroupViewModels.FirstOrDefault();
                else
                {
                    // If the new configuration has no group with the old GroupId, or the
                    // configuration is null, the selection falls back to the first child of the
                    // first group as above.
                    if (_currentConfigurationViewModel?.GetConfiguration(selectedCategory.GroupId) == null)
                        CurrentSelectedConfigurationGroup = _currentConfigurationViewModel?.PropertyGroupViewModels.FirstOrDefault()?.PropertyGroupViewModels.FirstOrDefault();
                    else
                        CurrentSelectedConfigurationGroup = _currentConfigurationViewModel?.GetConfiguration(selectedCategory.GroupId);
                }

                // Setting IsSelected marks the node in the tree. Its PropertyChanged reaches
                // TreeViewSelectionChangedEventHandler, which assigns the group that is already
                // current, so nothing changes.
                if (CurrentSelectedConfigurationGroup != null)
                    CurrentSelectedConfigurationGroup.IsSelected = true;
            }
        }

        /// <summary>
        /// The viewmodel to manage personal cards for one to one copy if browsing is done at this computer.
        /// </summary>
        public PersonalCardDataViewModel CurrentPersonalCardsDataViewModel {
            get {
                return _currentCardsViewModel;
            }
            set {
                // No equality check here, so every assignment raises a change notification, even
                // when the same instance is assigned again.
                _currentCardsViewModel = value;
                OnPropertyChanged(nameof(CurrentPersonalCardsDataViewModel));

            }
        }


        /// <summary>
        /// Initializes a new instance of the ConfigurationTabViewModel class.
        /// </summary>
        public ConfigurationTabViewModel(
            EcoLockService lockService,
            IUIManager uIManager,
            IMessenger messenger,
            ConfigFileImportExport configFileImportExport,
            ILogger<ConfigurationTabViewModel> logger
        )
        {
            this._logger = logger;
            this._lockService = lockService;
            this._uIManager = uIManager;
            this._messenger = messenger;
            this._configFileImportExport = configFileImportExport;


            // Updates for this tab are both sent and received on the "globalConfigViewUpdate"
            // token, so reads, imports and merges all end up in
            // ConfigurationUpdateMessageReceiver.
            this._messenger.Register<ConfigurationUpdateMessage>(this, ConfigurationUpdateMessageReceiver, "globalConfigViewUpdate");
            this._lockService.EcoLockChanged += EcoLockChangedEventHandler;

            // Created up front with a null argument, so OnetoOneCopy, ReadConfigurationAsync and
            // WriteConfigurationAsync can use the cards view model without null checks.
            this.CurrentPersonalCardsDataViewModel = new PersonalCardDataViewModel(null);
            PersonalLockerMode = false;


        }


        private void ConfigurationUpdateMessageReceiver(ConfigurationUpdateMessage msg)
        {
            // Only New and Renamed change anything; any other message type is ignored.
            switch (msg.Type)
            {
                case ConfigurationUpdateMessageType.New:
                    this.CurrentConfigurationViewModel = msg.Configuration;
                    // A null configuration is allowed here and clears the tab; Revalidate is
                    // skipped through the null-conditional.
                    this.CurrentConfigurationViewModel?.Revalidate();
                    break;
                case ConfigurationUpdateMessageType.Renamed:
                    // A rename is applied only when the GUIDs match, so renaming a configuration
                    // other than the shown one leaves the tab alone. Only the description is
                    // copied, not the whole view model.
                    if (this.CurrentConfigurationViewModel?.GetConfiguration().GUID == msg.Configuration.GetConfiguration().GUID)
                    {
                        CurrentConfigurationViewModel.ConfigurationDescription = msg.Configuration.ConfigurationDescription;
                    }
                    break;
                default:
                    break;
            }
        }

        private async Task ReadConfigurationAsync()
        {
            // Without one-to-one copy, an empty deck is passed to the new configuration view model
            // rather than null.
            PersonalLockerCardsDeck? cards = new PersonalLockerCardsDeck();

            if (OnetoOneCopy)
            {
                // Cards are read before the configuration, and the cards view is cleared and
                // refilled with them. ConfigureAwait(true) returns to the UI thread for these
                // view-model calls.
                cards = await this._lockService.ReadPersonalLockerCardsAsync(_lockService.CurrentEcoLock.LockType).ConfigureAwait(true);
                this._currentCardsViewModel.DeleteAllCards();
                this._currentCardsViewModel.SetNewCards(cards);
            }
            else
            {
                // Without one-to-one copy, cards left over from an earlier read are cleared, if
                // any deck exists.
                if (this._currentCardsViewModel._cardsDeck != null)
                {
                    this._currentCardsViewModel.DeleteAllCards();
                }
            }

            // The busy cursor covers only the configuration read; the card read above runs before
            // it is set.
            this._uIManager.SetMouseCursorBusy(true);
            // Both reads use the lock type of the lock currently connected. The resulting view
            // model wraps the read configuration together with the cards obtained above.
            ConfigurationViewModel configurationViewModel = new ConfigurationViewModel(await this._lockService.ReadLockConfigurationAsync(_lockService.CurrentEcoLock.LockType).ConfigureAwait(true), this._lockService, this._uIManager, cards);
            // The new view model is not assigned directly; it reaches
            // CurrentConfigurationViewModel through the messenger receiver as a New update, which
            // also revalidates it.
            this._messenger.Send<ConfigurationUpdateMessage>(new ConfigurationUpdateMessage(configurationViewModel), "globalConfigViewUpdate");

            this._uIManager.SetMouseCursorBusy(false);
            this._uIManager.Refresh();

        }




        private async void ImportConfiguration()
        {
            await ImportConfigurationAsync();
        }

        private async Task ImportConfigurationAsync()
        {
            // A null path means the file dialog was closed without a choice, and then nothing
            // happens.
            string path = _uIManager.SelectFile(ConfigFileImportExport.FILE_FILTER);
            if (path != null)
            {
                int error = 0;
                try
                {
                    // ParseConfiguration can throw the three exception types caught below, and
                    // each one maps to an error code that picks a dialog after the try block.
                    LockConfiguration importedConfiguration = this._configFileImportExport.ParseConfiguration(path);

                    // A lock type of 0 is handled as a configuration imported without a lock type.
                    // It can only be applied on top of the configuration of a connected lock.
                    if (importedConfiguration.LockType==0)
                    {

                        // With no connected lock configuration, the user is only told to connect
                        // the lock; the following if then fails and nothing is imported.
                        if (_lockService.CurrentEcoLock==null || _lockService.CurrentEcoLock.Configuration == null)
                        {
                            await _uIManager.ShowMessage(new InformationDialogViewModel()
                            {
                                Title = "Old configuration import",
                                Message = "Please connect the right lock for this configuration",
                                OkText = "OK"
                            });
                        }

                        if (_lockService.CurrentEcoLock != null && _lockService.CurrentEcoLock.Configuration != null)
                        {

                            // Values from the file are merged into the connected lock's
                            // configuration, so the lock's structure is kept, and the imported
                            // file's description is applied to the result afterward.
                            LockConfiguration config = ConfigurationHelper.MergeValidValues(_lockService.CurrentEcoLock.Configuration, importedConfiguration);

                            // The description comes from the file rather than from the lock
                            // configuration, so the imported name is what the tab shows.
                            config.ConfigurationDescription = importedConfiguration.ConfigurationDescription;

                            this._messenger.Send(new ConfigurationUpdateMessage(new ConfigurationViewModel(config, _lockService, _uIManager)), "globalConfigViewUpdate");
                        }
                            

                        

                    }
                    else
                    {
                        ConfigurationViewModel configurationViewModel;
                        // A typed configuration is used as-is when no lock configuration is
                        // available. Otherwise it is combined with the lock's configuration
                        // through MergeConfig, with the lock configuration as the first argument.
                        if (_lockService.CurrentEcoLock == null || _lockService.CurrentEcoLock.Configuration == null)
                        {
                            configurationViewModel = new ConfigurationViewModel(importedConfiguration, this._lockService, this._uIManager);
                        }
                        else
                        { 
                            // MergeConfig is called here with the same argument order as in
                            // EcoLockChangedEventHandler: the lock's configuration first, the
                            // other configuration second.
                            configurationViewModel = new ConfigurationViewModel(ConfigurationHelper.MergeConfig(_lockService.CurrentEcoLock.Configuration, importedConfiguration), this._lockService, this._uIManager);
                        }
                        
                        this._messenger.Send(new ConfigurationUpdateMessage(configurationViewModel), "globalConfigViewUpdate");
                    }

                        
                        
                }
                catch (FileNotFoundException)
                {
                    error = 1;
                }
                catch (FileParsingException)
                {
                    error = 2;
                }
                catch (ArgumentException)
                {
                    error = 3;
                }
                
                // Error codes are 1 = file missing, 2 = invalid content, 3 = wrong extension. Any
                // other exception is not caught here and reaches the app's unhandled exception
                // handler through ImportConfiguration.
                switch (error)
                {
                    case 1:
                        await _uIManager.ShowMessage(new InformationDialogViewModel()
                        {
                            Title = "Import failed",
                            Message = "File was not found or accessible.",
                            OkText = "OK"
                        });
                        break;
                    case 2:
                        await _uIManager.ShowMessage(new InformationDialogViewModel()
                        {
                            Title = "Parsing failed",
                            Message = "File is not in correct format",
                            OkText = "OK"
                        });
                        break;
                    case 3:
                        await _uIManager.ShowMessage(new InformationDialogViewModel()
                        {
                            Title = "Wrong file type",
                            Message = "Selected file is not of type '.json' or '.gatconfig' ",
                            OkText = "OK"
                        });
                        break;
                    default:
                        break;
                }
                
            }
        }

        private void ExportConfiguration()
        {
            // CanExportConfiguration ensures a configuration is loaded before this runs.
            LockConfiguration conf = CurrentConfigurationViewModel.GetConfiguration();
            // Colons are removed from the suggested file name; for example, a description "Site
            // 12:30" is suggested as "Site 1230".
            string path = _uIManager.SelectFileToSave(ConfigFileImportExport.JSON_FILTER, conf.ConfigurationDescription.Replace(":",String.Empty));
            if (path != null)
            {
                // The new GUID is assigned to the result of Clone rather than to the configuration
                // held by the view model, so the exported file carries its own id.
                conf = conf.Clone();
                conf.GUID = Guid.NewGuid();
                this._configFileImportExport.ExportConfigurations(conf, path);
            }
        }

        private async Task WriteConfigurationAsync()
        {
            object exception = null;

            bool noConfiguration = false;
            try
            {
 
                // Local error codes. Each catch below records one of them together with the
                // exception, and the switch after the try picks the matching dialog.
                const int NO_ERROR = 0,
                          ERROR_INCORRECT_VALUE = 1,
                          ERROR_PARAMETERS_NOT_APPLIED = 2,
                          ERROR_LOCK_CONFIGURATION_MISMATCH = 3,
                          ERROR_UNKNOWN = 4;

                int error = NO_ERROR;
                try
                {
                    this._uIManager.SetMouseCursorBusy(true);

                    // With one-to-one copy, the card deck from the cards view model goes to the
                    // lock along with the configuration; the other arguments are passed as false,
                    // null and null.
                    if (OnetoOneCopy)
                    {
                        await this._lockService.WriteLockConfigurationAsync(CurrentConfigurationViewModel.GetConfiguration(), false, null, null, _currentCardsViewModel._cardsDeck).ConfigureAwait(true);
                    }
                    else
                    {
                        await this._lockService.WriteLockConfigurationAsync(CurrentConfigurationViewModel.GetConfiguration()).ConfigureAwait(true);
                    }

                    // Time is written only after the configuration write has finished without
                    // throwing. A throw in the write skips this step and goes to the catches.
                    if (SetTime)
                    {
                        // The value written is _selectedDateTime, as last updated by the timer or
                        // the custom time dialog. It is read back from the lock right after.
                        await this._lockService.SetTimeAsync(_selectedDateTime, true);

                        DateTime dateInLock = await this._lockService.ReadDateTimeAsync().ConfigureAwait(true);

                        string description = "Time of lock set to " + dateInLock.ToString() + ". \n";

                        // Check if the local time zone supports daylight saving time and if the specified date and time fall within DST
                        if (TimeZoneInfo.Local.SupportsDaylightSavingTime && dateInLock.IsDaylightSavingTime())
                        {
                            // Add one hour to the specified time
                            description += "Time with daylight saving time is " + dateInLock.AddHours(1.0).ToString() + ".";
                        }
                    }

                }
                catch (IncorrectValueException exc)
                {
                    exception = exc;
                    error = ERROR_INCORRECT_VALUE;
                }
                catch (ParametersNotAppliedToConfigurationException ex)
                {
                    exception = ex;
                    error = ERROR_PARAMETERS_NOT_APPLIED;
                }
                catch (LockConfigurationMismatchException ex)
                {
                    exception = ex;
                    error = ERROR_LOCK_CONFIGURATION_MISMATCH;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    error = ERROR_UNKNOWN;
                }
                // NO_ERROR matches no case and falls to default, so a successful write shows no
                // dialog here; the finally block still runs.
                switch (error)
                {
                    case ERROR_INCORRECT_VALUE:
                        // The message lists each rejected property with the value the lock holds;
                        // for example, two rejected pairs give two lines of the form "Name (Lock
                        // value: x)".
                        IncorrectValueException incorrectValueException = (IncorrectValueException)exception;
                        StringBuilder sb = new StringBuilder("Following parameters were not accepted (Please check if value is correct):\n");
                        foreach (Property property in from pair in incorrectValueException.IncorrectValues
                                                      select pair.Item1)
                        {
                            sb.Append(property.Name).Append(" (Lock value: ").Append(property.Value?.ToString()).Append(")\n");
                        }

                        await _uIManager.ShowMessage(new InformationDialogViewModel()
                        {
                            Title = "Parameter Exception",
                            Message = sb.ToString(),
                            OkText = "OK"
                        });
                        // Each error path clears the busy cursor. The finally block clears it
                        // again in every case, including success.
                        this._uIManager.SetMouseCursorBusy(false);
                        break;
                    case ERROR_PARAMETERS_NOT_APPLIED:
                        await _uIManager.ShowMessage(new InformationDialogViewModel()
                        {
                            Title = "Configuration of lock failed",
                            Message = "Lock configuration error. Not all lock parameters were successfully written. Please make sure that thew newest lock firmware is installed.",
                            OkText = "OK"
                        });
                        this._uIManager.SetMouseCursorBusy(false);
                        break;
                    case ERROR_LOCK_CONFIGURATION_MISMATCH:
                        LockConfigurationMismatchException lockConfigurationMismatchException = (LockConfigurationMismatchException)exception;
                        // The mismatch message names the lock type of the exception's ConfigA,
                        // converted to text through EcoLockTypeConverter.
                        this._uIManager.SetMouseCursorBusy(false);
                        await _uIManager.ShowMessage(new InformationDialogViewModel()
                        {
                            Title = "Lock type mismatch",
                            Message = "Configuration of lock type " + EcoLockTypeConverter.GetDescriptionFromInt(lockConfigurationMismatchException.ConfigA.LockType) + " is not compatible with current lock",
                            OkText = "OK"
                        });
                        break;
                    case ERROR_UNKNOWN:
                        Exception exc = (Exception)exception;
                        this._logger.LogError(exc, "Error in Write Configuration method.");
                        this._uIManager.SetMouseCursorBusy(false);

                        await _uIManager.ShowMessage(new InformationDialogViewModel()
                        {
                            Title = "Lock link lost",
                            Message = "Please Check Locker Connection",
                            OkText = "OK"
                        });

                        // Any other exception is logged and shown as a lost connection, and the
                        // flag makes the finally block keep the personal cards.
                        noConfiguration = true;
                        break;
                    default:
                        break;
                }
            }
            finally 
            {
                // On success and on the three specific errors the personal cards are cleared after
                // the write; only the unknown-error path keeps them.
                if (!noConfiguration)
                {
                    this.CurrentPersonalCardsDataViewModel.DeleteAllCards();
                }

                this._uIManager.SetMouseCursorBusy(false);
                this._uIManager.Refresh();
            }
        }

        private void SaveLoadConfiguration()
        {
            // Switches to the configuration page and sets LastNavigationItem to LOCKMODE.
            this._uIManager.SwitchNavigationItem(NavigationItemType.CONFIGURATION);
            this._uIManager.LastNavigationItem = NavigationItemType.LOCKMODE;
        }







        private void EcoLockChangedEventHandler(object sender, EcoLockChangedEvent e)
        {
            // Acts only when both configurations exist and their value-independent hashes differ,
            // so a lock with the same structure but different values leaves the tab unchanged.
            if (this._currentConfigurationViewModel != null && _lockService.CurrentEcoLock?.Configuration != null && this._currentConfigurationViewModel.ConfigurationHashWithoutValues != _lockService.CurrentEcoLock.Configuration.GetHashCodeWithoutValues())
            {
                // For a lock of the same type, the tab's current configuration is merged with the
                // lock's configuration and sent as a New update.
                if (this._currentConfigurationViewModel.LockType == this._lockService.CurrentEcoLock.LockType)
                {
                    this._logger.LogInformation("Merging configuriatons");
                    ConfigurationViewModel viewModel = new ConfigurationViewModel(ConfigurationHelper.MergeConfig(this._lockService.CurrentEcoLock.Configuration, this.CurrentConfigurationViewModel.GetConfiguration()), this._lockService, this._uIManager);
                    this._messenger.Send(new ConfigurationUpdateMessage(viewModel), "globalConfigViewUpdate");
                }
                else
                {
                    // For a lock of a different type, the cards are cleared and a null
                    // configuration is sent, which clears the tab through the receiver.
                    CurrentPersonalCardsDataViewModel.DeleteAllCards();
                    this._messenger.Send(new ConfigurationUpdateMessage(null), "globalConfigViewUpdate");
                }
            }

            if (this._lockService.CurrentEcoLock != null)
            {
                // The mode text is matched by substring, so any mode containing "Personal" counts
                // as personal locker mode.
                PersonalLockerMode = _lockService.CurrentEcoLock.Mode.Contains("Personal");
            }
            else
            {
                PersonalLockerMode = false;
            }


            // Refreshes the UI after every lock change, whether or not the configuration or the
            // mode changed.
            this._uIManager.Refresh();
        }


        /// <summary>
        /// Subscribes recursively to every descendant group, but not to the node passed in. The
        /// root configuration's own PropertyChanged is therefore never handled.
        /// </summary>
        private void AddConfigEventHandlerForChanges(ConfigurationPropertyGroupViewModel configuration)
        {
            if (configuration != null)
            {
                foreach (ConfigurationPropertyGroupViewModel child in configuration.PropertyGroupViewModels)
                {
                    // Each child is subscribed before recursing, so nodes at all depths report
                    // selection changes.
                    child.PropertyChanged += TreeViewSelectionChangedEventHandler;
                    AddConfigEventHandlerForChanges(child);
                }
            }
        }

        /// <summary>
        /// Mirrors AddConfigEventHandlerForChanges over the same tree, so every handler added there
        /// is removed before a configuration is replaced.
        /// </summary>
        private void RemoveConfigEventHandlerForChanges(ConfigurationPropertyGroupViewModel configuration)
        {
            if (configuration != null)
            {
                foreach (ConfigurationPropertyGroupViewModel child in configuration.PropertyGroupViewModels)
                {
                    child.PropertyChanged -= TreeViewSelectionChangedEventHandler;
                    RemoveConfigEventHandlerForChanges(child);
                }
            }
        }

        private void TreeViewSelectionChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected changes are handled; all other property changes in the tree are
            // ignored.
            if (e.PropertyName.Equals("IsSelected"))
            {
                // Only a node becoming selected updates the current group. When the previous node
                // is deselected, its false value is ignored, so the selection does not pass
                // through null.
                if (sender is ConfigurationPropertyGroupViewModel configuration && configuration.IsSelected)
                {
                    this.CurrentSelectedConfigurationGroup = configuration;
                }
            }
        }


        /// <summary>
        /// Backing fields for SelectedDateTime and DateTimeString; ResetTime also writes them
        /// directly.
        /// </summary>
        private DateTime _selectedDateTime;

        private string _dateTimeString;

        /// <summary>
        /// Null while no time sync is running; ResetTime creates or discards it depending on
        /// SetTime.
        /// </summary>
        private DispatcherTimer? _timer;

        private async Task StartTimerForDateTimePickUpSync()
        {
            // Each call creates a new timer and attaches a new tick handler. The caller must start
            // it, as ResetTime does right after this call.
            _timer = new DispatcherTimer();
            // A one-second interval, so a manual time picked at 10:00:00 shows 10:00:01 after one
            // tick.
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += (_, __) =>
            {
                // In auto mode the clock value is taken fresh and converted into the selected
                // zone, so any drift is cleared on every tick.
                if (IsAutoTimeEnabled)
                {
                    SelectedDateTime = DateTime.Now;
                    ConvertTime();
                }
                else
                {
                    // In manual mode the picked value is only advanced; it is not converted again,
                    // so it stays in the zone in which it was shown.
                    SelectedDateTime = SelectedDateTime.AddSeconds(1);
                }
            };
            // Converts once right away, so the shown time matches the selected zone before the
            // first tick.
            ConvertTime();
        }

        private void ConvertTime()
        {
            // A null zone is replaced with the local zone through the setter. That setter itself
            // calls ConvertTime once, after which the conversion below runs again.
            if (SelectedTimeZone == null)
            {
                SelectedTimeZone = TimeZoneInfo.Local;
            }

            // Convert DateTime to User-Defined Zone
            SelectedDateTime = TimeZoneDateHelper.GetCorrectLocalTime(_selectedDateTime, SelectedTimeZone);
        }
    }
}
