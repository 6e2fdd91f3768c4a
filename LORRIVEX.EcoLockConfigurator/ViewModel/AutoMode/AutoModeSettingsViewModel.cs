using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.Messaging;
using LORRIVEX.EcoLockConfigurator.Messaging.Messages;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector.Firmware;
using LORRIVEX.EcoLockConfigurator.ViewModel.Common;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.AutoMode
{
    /// <summary>
    /// Settings screen of the auto mode: the user chooses which tasks run on every lock and with
    /// which values, then starts the session. A firmware task runs when a file is chosen (the
    /// empty first entry means none); the configuration is the one loaded on the
    /// "globalConfigViewUpdate" bus, e.g. from the configuration library.
    /// </summary>
    public class AutoModeSettingsViewModel : ViewModelBase, IAutoModeViewModel
    {
        private readonly AutoModeHelper _autoModeHelper;
        private readonly FileAccessService _fileAccessService;
        private readonly IUIManager _uiManager;
        private ConfigurationViewModel _configuration;

        public AutoModeViewModel? Parent { get; set; }

        public ObservableCollection<FirmwareFileViewModel> FirmwareFiles { get; } = new();
        public ObservableCollection<FirmwareFileViewModel> ReaderFirmwareFiles { get; } = new();
        public ObservableCollection<FirmwareFileViewModel> HIDSEFirmwareFiles { get; } = new();
        public ObservableCollection<FirmwareFileViewModel> BleQuinticFirmwareFiles { get; } = new();
        public ObservableCollection<FirmwareFileViewModel> BleSilabsFirmwareFiles { get; } = new();
        public ObservableCollection<FirmwareFileViewModel> BleSTM32WBFirmwareFiles { get; } = new();

        public FirmwareFileViewModel? SelectedFirmwareFile { get; set; }
        public FirmwareFileViewModel? SelectedReaderFirmwareFile { get; set; }
        public FirmwareFileViewModel? SelectedHIDSEFirmwareFile { get; set; }
        public FirmwareFileViewModel? SelectedBleQuinticFirmwareFile { get; set; }
        public FirmwareFileViewModel? SelectedBleSilabsFirmwareFile { get; set; }
        public FirmwareFileViewModel? SelectedBleSTM32WBFirmwareFile { get; set; }

        public bool DoRestartLock { get; set; } = true;
        public bool DoSetDateTime { get; set; } = true;
        public bool DoAntennaAdjustment { get; set; }
        public bool DoLockNumberUpdate { get; set; }

        /// <summary>
        /// Lock number given to the first lock; it goes up by one after each successful lock.
        /// </summary>
        public int StartLockNumber { get; set; } = 1;

        public ObservableCollection<TimeZoneInfo> TimeZones { get; } = new(TimeZoneInfo.GetSystemTimeZones());

        public TimeZoneInfo SelectedTimeZone { get; set; } = TimeZoneInfo.Local;

        /// <summary>
        /// Configuration written to every lock; null writes none.
        /// </summary>
        public ConfigurationViewModel Configuration
        {
            get => _configuration;
            set
            {
                _configuration = value;
                OnPropertyChanged();
            }
        }

        public ICommand LoadConfigurationCommand { get; }
        public ICommand StartAutoModeCommand { get; }

        public AutoModeSettingsViewModel(AutoModeHelper autoModeHelper, FileAccessService fileAccessService, IMessenger messenger, IUIManager uIManager)
        {
            _autoModeHelper = autoModeHelper;
            _fileAccessService = fileAccessService;
            _uiManager = uIManager;

            messenger.Register<ConfigurationUpdateMessage>(this, msg =>
            {
                if (msg.Type == ConfigurationUpdateMessageType.New)
                {
                    Configuration = msg.Configuration;
                }
            }, "globalConfigViewUpdate");

            // The configuration library returns to the last navigation item after loading.
            LoadConfigurationCommand = new RelayCommand(_ =>
            {
                _uiManager.SwitchNavigationItem(NavigationItemType.CONFIGURATION);
                _uiManager.LastNavigationItem = NavigationItemType.AUTOMODE;
            });
            StartAutoModeCommand = new RelayCommand(_ => StartAutoMode(), _ => StartLockNumber >= 1 && StartLockNumber <= 0xFFFF);

            RefreshFirmwareFiles();
            _fileAccessService.LockFirmwareChanged += (_, _) => Application.Current.Dispatcher.Invoke(RefreshFirmwareFiles);
        }

        private void StartAutoMode()
        {
            SetFirmwareTask(_autoModeHelper.FirmwareTask, SelectedFirmwareFile);
            SetFirmwareTask(_autoModeHelper.ReaderFirmwareTask, SelectedReaderFirmwareFile);
            SetFirmwareTask(_autoModeHelper.HIDSEFirmwareTask, SelectedHIDSEFirmwareFile);
            SetFirmwareTask(_autoModeHelper.BleQuinticFirmwareTask, SelectedBleQuinticFirmwareFile);
            SetFirmwareTask(_autoModeHelper.BleSilabsFirmwareTask, SelectedBleSilabsFirmwareFile);
            SetFirmwareTask(_autoModeHelper.BleSTM32WBFirmwareTask, SelectedBleSTM32WBFirmwareFile);
            _autoModeHelper.RestartLockTask.SetExecution(DoRestartLock);
            // A copy, because the helper writes each lock's number into the configuration.
            _autoModeHelper.ConfigurationUpdateTask.SetExecution(Configuration != null, Configuration?.GetConfiguration().Clone());
            _autoModeHelper.LockNumberUpdateTask.SetExecution(DoLockNumberUpdate, StartLockNumber);
            _autoModeHelper.SetDateTimeAdjustmentTask.SetExecution(DoSetDateTime, SelectedTimeZone);
            _autoModeHelper.AntennaAdjustmentTask.SetExecution(DoAntennaAdjustment);
            _autoModeHelper.SelectedTimeZone = SelectedTimeZone;

            Parent?.StartAutoMode();
        }

        /// <summary>
        /// Files already installed on a lock are skipped, so a lock that is connected again is not
        /// updated twice.
        /// </summary>
        private void SetFirmwareTask(AutoModeTask task, FirmwareFileViewModel? file)
        {
            task.SetExecution(file != null, file == null ? null : new FirmwareUpdateParameters
            {
                FwFile = file.FirmwareFilePath,
                FwVersion = _fileAccessService.GetVersion(file.FirmwareFilePath),
                SkipIfAlreadyInstalled = true
            });
        }

        /// <summary>
        /// Rebuilds the lists from the firmware library and keeps each choice that is still there.
        /// </summary>
        private void RefreshFirmwareFiles()
        {
            SelectedFirmwareFile = FillList(FirmwareFiles, EcoLockTypeConverter.LockTypeToName
                .Where(type => _fileAccessService.LockFirmwaresByType.ContainsKey(type.Key))
                .SelectMany(type => _fileAccessService.LockFirmwaresByType[type.Key]
                    .Select(x => new FirmwareFileViewModel { Name = type.Value + " | " + x.Version, FirmwareFilePath = x.FirmwareFile.FullName })), SelectedFirmwareFile);
            SelectedReaderFirmwareFile = FillList(ReaderFirmwareFiles, ToViewModels(_fileAccessService.ReaderFirmwares), SelectedReaderFirmwareFile);
            SelectedHIDSEFirmwareFile = FillList(HIDSEFirmwareFiles, ToViewModels(_fileAccessService.HIDSEFirmwares), SelectedHIDSEFirmwareFile);
            SelectedBleQuinticFirmwareFile = FillList(BleQuinticFirmwareFiles, ToViewModels(_fileAccessService.BleQuinticFirmwares), SelectedBleQuinticFirmwareFile);
            SelectedBleSilabsFirmwareFile = FillList(BleSilabsFirmwareFiles, ToViewModels(_fileAccessService.BleSilabsFirmwares), SelectedBleSilabsFirmwareFile);
            SelectedBleSTM32WBFirmwareFile = FillList(BleSTM32WBFirmwareFiles, ToViewModels(_fileAccessService.BleSTM32WBFirmware), SelectedBleSTM32WBFirmwareFile);
            // Empty name: every binding reads its property again.
            OnPropertyChanged(string.Empty);
        }

        private static IEnumerable<FirmwareFileViewModel> ToViewModels(List<LocalFirmwareFile> files) =>
            files.Select(x => new FirmwareFileViewModel { Name = x.Version, FirmwareFilePath = x.FirmwareFile.FullName });

        /// <summary>
        /// Sorted newest first, after an empty entry that stands for "no update". Returns the
        /// previous choice if the list still holds it, else null.
        /// </summary>
        private static FirmwareFileViewModel? FillList(ObservableCollection<FirmwareFileViewModel> list, IEnumerable<FirmwareFileViewModel> files, FirmwareFileViewModel? selected)
        {
            list.Clear();
            files.ToList().ForEach(list.Add);
            list.SortObservableCollection();
            list.Insert(0, null);
            return list.Contains(selected) ? selected : null;
        }
    }
}
