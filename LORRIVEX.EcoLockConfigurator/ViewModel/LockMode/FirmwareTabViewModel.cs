/*
 * Backs the firmware tab of the lock configurator. It keeps one selectable list of firmware files
 * for each target (main lock firmware, reader, HID SE chip, Quintic, STM32WB and Silabs BLE, and
 * BLE bootloader) and runs the matching update through EcoLockService. The lists are rebuilt from
 * FileAccessService whenever the connected lock changes or the firmware store raises
 * LockFirmwareChanged. Each rebuild keeps a user-picked custom file at the top and restores the
 * previous selection when it is still present. An update first validates the chosen file against
 * the pattern part of its filter, then holds a FirmwareUpdate model for the length of the service
 * call so UpdateFirmwareModel can push progress into it, and finally shows a result or error
 * dialog and clears the model. Capability flags for the reader, HID SE, BLE and bootloader updates
 * are copied from the lock only while it reports passive status.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector;
using LORRIVEX.EcoLockConfigurator.ViewModel.Common;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;
using Microsoft.Extensions.Logging;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.LockMode
{
    /// <summary>
    /// List rebuilding, selection memory and command state all live in this class. The event
    /// handlers marshal rebuilding onto the WPF dispatcher, so collection changes run on the UI
    /// thread whichever thread raises the events.
    /// </summary>
    public class FirmwareTabViewModel : ViewModelBase, ILockModeTabEntry
    {
        #region Constructor

        /// <summary>
        /// It subscribes to lock changes first, then builds every list once from the service's
        /// current lock, and only after that subscribes to firmware-store changes. This first
        /// rebuild runs directly on the constructing thread, not through the dispatcher.
        /// </summary>
        public FirmwareTabViewModel(EcoLockService lockService, IUIManager uIManager,
            FileAccessService fileAccessService, ILogger<FirmwareTabViewModel> logger)
        {
            _lockService = lockService;
            _uiManager = uIManager;
            _logger = logger;
            _fileAccessService = fileAccessService;

            _lockService.EcoLockChanged += EcoLockChangedEventHandler;

            // Builds all seven lists. With a null CurrentEcoLock, the main list offers firmware of
            // every lock type known to EcoLockTypeConverter.
            UpdateFirmwareSelection(_lockService.CurrentEcoLock);

            _fileAccessService.LockFirmwareChanged += FirmwareUpdatedEvent;
        }

        #endregion

        #region private variables

        /// <summary>
        /// Each filter is "description|pattern" for the file dialog. The validators take the text
        /// after the single "|" as the required pattern. The main and HID SE filters share "*.enc",
        /// and the Silabs, STM32WB and bootloader filters share "*.gbl", so the extension check
        /// alone cannot tell those files apart.
        /// </summary>
        private const string FILETYPEFILTER = "Firmware File (*.enc)|*.enc";
        private const string READERFILETYPEFILTER = "Reader Firmware (*.dat)|*.dat";
        private const string QuinticBLEFILETYPEFILTER = "BLE Quintic Firmware (*.bin)|*.bin";
        /// <summary>
        /// Also used to validate the bootloader file in UpdateBLESilabsFirmware, so a Silabs
        /// bootloader must be a .gbl file as well. The leading space sits in the description part
        /// and does not affect the pattern.
        /// </summary>
        private const string SilabsBLEFILETYPEFILTER = " BLE Silabes Firmware (*.gbl)|*.gbl";
        private const string STM32WBBLEFILETYPEFILTER = " BLE STM32WB Firmware (*.gbl)|*.gbl";
        private const string BLEBootloaderTYPEFILTER = "BLE Bootloader (*.gbl)|*.gbl";
        private const string HIDSEFILETYPEFILTER = "HID SE Firmware (*.enc)|*.enc";
        private readonly ILogger _logger;
        private readonly FileAccessService _fileAccessService;
        private readonly EcoLockService _lockService;
        private readonly IUIManager _uiManager;
        /// <summary>
        /// Non-null only while an update call is running. UpdateFirmwareModel writes progress into
        /// it, and every update method clears it in its finally block.
        /// </summary>
        private FirmwareUpdateViewModel _firmwareUpdate;

        /// <summary>
        /// Holds at most one user-picked file per list. Rebuilds put it back at index 0 after
        /// sorting, and picking a new file replaces the old entry instead of adding a second one.
        /// </summary>
        private FirmwareFileViewModel _customFirmware;
        private FirmwareFileViewModel _customReaderFirmware;
        private FirmwareFileViewModel _customHIDSEFirmware;
        private FirmwareFileViewModel _customBleQuinticFirmware;
        private FirmwareFileViewModel _customBleSTM32WBFirmware;
        private FirmwareFileViewModel _customBleSilabsFirmware;
        private FirmwareFileViewModel _customBleBootloader;


        /// <summary>
        /// Remembers the last selection per list so that a rebuild, which clears and refills the
        /// list, can choose it again. Most setters copy only non-null values here; the STM32WB
        /// setter copies any changed value, null included.
        /// </summary>
        private FirmwareFileViewModel _lastSelectedFirmwareFile;
        private FirmwareFileViewModel _lastSelectedReaderFirmwareFile;
        private FirmwareFileViewModel _lastSelectedHIDSEFirmwareFile;
        private FirmwareFileViewModel _lastSelectedBLEQuinticFirmwareFile;
        private FirmwareFileViewModel _lastSelectedBLESTM32WBFirmwareFile;
        private FirmwareFileViewModel _lastSelectedBLESilabsFirmwareFile;
        private FirmwareFileViewModel _lastSelectedBLEBootloader;

        private FirmwareFileViewModel _currentSelectedFirmwareFile;
        private FirmwareFileViewModel _currentSelectedReaderFirmwareFile;
        private FirmwareFileViewModel _currentSelectedHIDSEFirmwareFile;
        private FirmwareFileViewModel _currentSelectedBLESTM32WBFirmwareFile;
        private FirmwareFileViewModel _currentSelectedBLEQuinticFirmwareFile;
        private FirmwareFileViewModel _currentSelectedBLESilabsFirmwareFile;
        private FirmwareFileViewModel _currentSelectedBLEBootloader;


        /// <summary>
        /// Created lazily by the matching command properties and reused afterwards.
        /// </summary>
        private RelayCommand _updateReaderFirmwareCommand;
        private RelayCommand _updateHIDSEFirmwareCommand;

        private RelayCommand _selectReaderFileCommand;
        private RelayCommand _selectHIDSEFileCommand;
        private RelayCommand _updateBLEQuinticFirmwareCommand;
        private RelayCommand _updateBleSTM32WBFirmwareCommand;

        private RelayCommand _selectBLEQuinticFileCommand;
        private RelayCommand _selectBLESTM32WBFileCommand;

        private RelayCommand _selectBLESilabsFileCommand;

        private RelayCommand _updateFirmwareCommand;
        private RelayCommand _selectFileCommand;
        private RelayCommand _selectBLEBootloaderCommand;

        private RelayCommand _updateBLEBootloaderCommand;
        private RelayCommand _updateBLESilabsFirmwareCommand;


        /// <summary>
        /// Written only by EcoLockChangedEventHandler from the lock's own flags and exposed as
        /// properties. None of the CanUpdate checks in this class read them.
        /// </summary>
        private bool _readerUpdatePossible;
        private bool _bleUpdatePossible;
        private BLEChipType _bleChipType;
        private bool _BLEBootloaderUpdatePossible;
        /// <summary>
        /// Apart from its public setter, only the lock-removal path writes this flag, and it sets
        /// it to false. The bootloader command passes a fixed true instead of reading it.
        /// </summary>
        private bool _doBLEBootloaderUpdate;
        private bool _HIDSEUpdatePossible;

        #endregion

        /// <summary>
        /// Fixed label that ILockModeTabEntry requires.
        /// </summary>
        public string TabName => "Firmware";

        /// <summary>
        /// Always raises PropertyChanged, even when the value is unchanged. It records only
        /// non-null values as the last selection, so clearing the list during a rebuild does not
        /// lose the user's real choice.
        /// </summary>
        public FirmwareFileViewModel CurrentSelectedFirmwareFile
        {
            get => _currentSelectedFirmwareFile;
            set
            {
                _currentSelectedFirmwareFile = value;
                if (_currentSelectedFirmwareFile != null)
                {
                    _lastSelectedFirmwareFile = _currentSelectedFirmwareFile;
                }

                OnPropertyChanged(nameof(CurrentSelectedFirmwareFile));
            }
        }

        /// <summary>
        /// Same pattern as CurrentSelectedFirmwareFile, for the HID SE list.
        /// </summary>
        public FirmwareFileViewModel CurrentSelectedHIDSEFirmwareFile
        {
            get => _currentSelectedHIDSEFirmwareFile;
            set
            {
                _currentSelectedHIDSEFirmwareFile = value;
                if (_currentSelectedHIDSEFirmwareFile != null)
                {
                    _lastSelectedHIDSEFirmwareFile = _currentSelectedHIDSEFirmwareFile;
                }

                OnPropertyChanged(nameof(CurrentSelectedHIDSEFirmwareFile));
            }
        }

        /// <summary>
        /// Same pattern as CurrentSelectedFirmwareFile, for the reader list.
        /// </summary>
        public FirmwareFileViewModel CurrentSelectedReaderFirmwareFile
        {
            get => _currentSelectedReaderFirmwareFile;
            set
            {
                _currentSelectedReaderFirmwareFile = value;
                if (_currentSelectedReaderFirmwareFile != null)
                {
                    _lastSelectedReaderFirmwareFile = _currentSelectedReaderFirmwareFile;
                }

                OnPropertyChanged(nameof(CurrentSelectedReaderFirmwareFile));
            }
        }

        /// <summary>
        /// Unlike the other selections, this setter ignores equal values and also copies null into
        /// the last selection. Example: setting null after a pick forgets it, so the next
        /// RefreshBleSTM32WBFirmwareFiles falls back to the first entry. That entry is the custom
        /// file whenever one was picked.
        /// </summary>
        public FirmwareFileViewModel CurrentSelectedBleSTM32WBFirmwareFile
        {
            get => _currentSelectedBLESTM32WBFirmwareFile;
            set
            {
                if (_currentSelectedBLESTM32WBFirmwareFile != value)
                {
                    _currentSelectedBLESTM32WBFirmwareFile = value;
                    _lastSelectedBLESTM32WBFirmwareFile = _currentSelectedBLESTM32WBFirmwareFile;
                    OnPropertyChanged(nameof(CurrentSelectedBleSTM32WBFirmwareFile));
                }
            }
        }

        /// <summary>
        /// Same pattern as CurrentSelectedFirmwareFile, for the Quintic list.
        /// </summary>
        public FirmwareFileViewModel CurrentSelectedBLEQuinticFirmwareFile
        {
            get => _currentSelectedBLEQuinticFirmwareFile;
            set
            {
                _currentSelectedBLEQuinticFirmwareFile = value;
                if (_currentSelectedBLEQuinticFirmwareFile != null)
                {
                    _lastSelectedBLEQuinticFirmwareFile = _currentSelectedBLEQuinticFirmwareFile;
                }

                OnPropertyChanged(nameof(CurrentSelectedBLEQuinticFirmwareFile));
            }
        }

        /// <summary>
        /// Same pattern as CurrentSelectedFirmwareFile, for the bootloader list.
        /// </summary>
        public FirmwareFileViewModel CurrentSelectedBLEBootloader
        {
            get => _currentSelectedBLEBootloader;
            set
            {
                _currentSelectedBLEBootloader = value;
                if (_currentSelectedBLEBootloader != null)
                {
                    _lastSelectedBLEBootloader = _currentSelectedBLEBootloader;
                }

                OnPropertyChanged(nameof(CurrentSelectedBLEBootloader));
            }
        }

        /// <summary>
        /// Same pattern as CurrentSelectedFirmwareFile, for the Silabs list.
        /// </summary>
        public FirmwareFileViewModel CurrentSelectedBLESilabsFirmwareFile
        {
            get => _currentSelectedBLESilabsFirmwareFile;
            set
            {
                _currentSelectedBLESilabsFirmwareFile = value;
                if (_currentSelectedBLESilabsFirmwareFile != null)
                {
                    _lastSelectedBLESilabsFirmwareFile = _currentSelectedBLESilabsFirmwareFile;
                }

                OnPropertyChanged(nameof(CurrentSelectedBLESilabsFirmwareFile));
            }
        }

        /// <summary>
        /// Notifies only on a real change. Traces: null to a new model makes the first clause true,
        /// so it is stored. A model to null gives Equals(null) false, so it is stored. Null to null
        /// makes the first clause false, and null?.Equals yields null, which is not == false, so
        /// nothing happens. The private setter leaves only the update methods driving the progress
        /// view.
        /// </summary>
        public FirmwareUpdateViewModel FirmwareUpdate
        {
            get => _firmwareUpdate;
            private set
            {
                // The && binds tighter than ||, so the condition reads as (was null and new is
                // non-null) or (old differs from new).
                if (_firmwareUpdate == null && value != null || _firmwareUpdate?.Equals(value) == false)
                {
                    _firmwareUpdate = value;
                    OnPropertyChanged(nameof(FirmwareUpdate));
                }
            }
        }

        /// <summary>
        /// This and the boolean properties below follow one rule: writing the same value raises no
        /// PropertyChanged.
        /// </summary>
        public bool HIDSEUpdatePossible
        {
            get => _HIDSEUpdatePossible;
            set
            {
                if (value != _HIDSEUpdatePossible)
                {
                    _HIDSEUpdatePossible = value;
                    OnPropertyChanged(nameof(HIDSEUpdatePossible));
                }
            }
        }

        public bool ReaderUpdatePossible
        {
            get => _readerUpdatePossible;
            set
            {
                if (value != _readerUpdatePossible)
                {
                    _readerUpdatePossible = value;
                    OnPropertyChanged(nameof(ReaderUpdatePossible));
                }
            }
        }

        /// <summary>
        /// Copied from the lock while it is passive and reset to None otherwise; this class only
        /// stores it.
        /// </summary>
        public BLEChipType BLEChipType
        {
            get => _bleChipType;
            set
            {
                if (_bleChipType != value)
                {
                    _bleChipType = value;
                    OnPropertyChanged(nameof(BLEChipType));
                }
            }
        }

        public bool BleUpdatePossible
        {
            get => _bleUpdatePossible;
            set
            {
                if (value != _bleUpdatePossible)
                {
                    _bleUpdatePossible = value;
                    OnPropertyChanged(nameof(BleUpdatePossible));
                }
            }
        }

        public bool DoBLEBootloaderUpdate
        {
            get => _doBLEBootloaderUpdate;
            set
            {
                if (_doBLEBootloaderUpdate != value)
                {
                    _doBLEBootloaderUpdate = value;
                    OnPropertyChanged(nameof(DoBLEBootloaderUpdate));
                }
            }
        }

        public bool BLEBootloaderUpdatePossible
        {
            get => _BLEBootloaderUpdatePossible;
            set
            {
                if (value != _BLEBootloaderUpdatePossible)
                {
                    _BLEBootloaderUpdatePossible = value;
                    OnPropertyChanged(nameof(BLEBootloaderUpdatePossible));
                }
            }
        }

        /// <summary>
        /// Each update command pairs an async handler with a CanUpdate check as its second lambda.
        /// The property caches the instance on first access, so every binding gets the same
        /// command.
        /// </summary>
        public ICommand UpdateHIDSEFirmwareCommand =>
            _updateHIDSEFirmwareCommand ??= new RelayCommand(
                async param => await UpdateHIDSEFirmware(),
                param => CanUpdateHIDSEFirmware());

        public ICommand UpdateReaderFirmwareCommand =>
            _updateReaderFirmwareCommand ??= new RelayCommand(
                async param => await UpdateReaderFirmware(),
                param => CanUpdateReaderFirmware());

        public ICommand SelectReaderFileCommand =>
            _selectReaderFileCommand ??= new RelayCommand(
                param => SelectReaderFile());

        public ICommand SelectHIDSEFileCommand =>
            _selectHIDSEFileCommand ??= new RelayCommand(
                param => SelectHIDSEFile());

        /// <summary>
        /// Quintic and STM32WB share UpdateBLEFirmware. The selected file is read when the command
        /// executes, not when the command is built.
        /// </summary>
        public ICommand UpdateBLEQuinticFirmwareCommand =>
            _updateBLEQuinticFirmwareCommand ??= new RelayCommand(
                async param =>
                    await UpdateBLEFirmware(CurrentSelectedBLEQuinticFirmwareFile, QuinticBLEFILETYPEFILTER),
                param => CanUpdateBleQuinticFirmware());

        /// <summary>
        /// Passes false, so only the Silabs firmware is sent. UpdateSelectedBLEBootloaderCommand
        /// passes true to send the bootloader in the same service call.
        /// </summary>
        public ICommand UpdateBLESilabsFirmwareCommand =>
            _updateBLESilabsFirmwareCommand ??= new RelayCommand(
                async param => await UpdateBLESilabsFirmware(false),
                param => CanUpdateBLESilabsFirmware());

        public ICommand UpdateBLESTM32WBFirmwareCommand =>
            _updateBleSTM32WBFirmwareCommand ??= new RelayCommand(
                async param =>
                    await UpdateBLEFirmware(CurrentSelectedBleSTM32WBFirmwareFile, STM32WBBLEFILETYPEFILTER),
                param => CanUpdateSTM32WBFirmware());

        public ICommand SelectBLEQuinticFileCommand =>
            _selectBLEQuinticFileCommand ??= new RelayCommand(
                param => SelectBLEQuinticFile());

        public ICommand SelectBLESTM32WBFileCommand =>
            _selectBLESTM32WBFileCommand ??= new RelayCommand(
                param => SelectBLESTM32WBFile());

        public ICommand SelectBLESilabsFileCommand =>
            _selectBLESilabsFileCommand ??= new RelayCommand(
                param => SelectBLESilabsFile());

        public ICommand UpdateFirmwareCommand =>
            _updateFirmwareCommand ??= new RelayCommand(
                async param => await UpdateFirmware(),
                param => CanUpdateFirmware());

        public ICommand SelectFileCommand =>
            _selectFileCommand ??= new RelayCommand(
                _ => SelectFile());

        public ICommand SelectBLEBootloaderCommand =>
            _selectBLEBootloaderCommand ??= new RelayCommand(
                param => SelectBLEBootLoaderFile());

        /// <summary>
        /// Runs the Silabs firmware update with the bootloader flag set. Its can-execute check
        /// looks at the Silabs firmware selection; the bootloader file is validated only once the
        /// update runs.
        /// </summary>
        public ICommand UpdateSelectedBLEBootloaderCommand =>
            _updateBLEBootloaderCommand ??= new RelayCommand(
                async param => await UpdateBLESilabsFirmware(true),
                param => CanUpdateSilabsBootloader());

        /// <summary>
        /// The rebuild methods clear and refill these instances instead of assigning new
        /// collections, so bindings to them keep seeing updates.
        /// </summary>
        public ObservableCollection<FirmwareFileViewModel> AvailableFirmwareFiles { get; set; } = new();

        public ObservableCollection<FirmwareFileViewModel> AvailableReaderFirmwareFiles { get; set; } = new();
        public ObservableCollection<FirmwareFileViewModel> AvailableBLEQuinticFirmwareFiles { get; set; } = new();
        public ObservableCollection<FirmwareFileViewModel> AvailableBLESilabsFirmwareFiles { get; set; } = new();

        public ObservableCollection<FirmwareFileViewModel> AvailableBLEBootLoaderUpdate { get; set; } = new();

        public ObservableCollection<FirmwareFileViewModel> AvailableBLESTM32WBFirmwareFiles { get; set; } = new();
        public ObservableCollection<FirmwareFileViewModel> AvailableHIDSEFirmwareFiles { get; set; } = new();

        /// <summary>
        /// Needs a USB connection. A missing communicator makes the ?. chain null, which never
        /// equals USB, so the result is false. The same holds for the other USB-only checks below.
        /// </summary>
        private bool CanUpdateSilabsBootloader()
        {
            return _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.USB &&
                   _lockService.Ready && CurrentSelectedBLESilabsFirmwareFile != null;
        }

        private bool CanUpdateSTM32WBFirmware()
        {
            return _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.USB &&
                   _lockService.Ready &&
                   CurrentSelectedBleSTM32WBFirmwareFile != null;
        }

        private bool CanUpdateBLESilabsFirmware()
        {
            return _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.USB &&
                   _lockService.Ready &&
                   CurrentSelectedBLESilabsFirmwareFile != null;
        }

        private bool CanUpdateBleQuinticFirmware()
        {
            return _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.USB &&
                   _lockService.Ready &&
                   CurrentSelectedBLEQuinticFirmwareFile != null;
        }

        private bool CanUpdateHIDSEFirmware()
        {
            return _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.USB &&
                   _lockService.Ready
                   && CurrentSelectedHIDSEFirmwareFile != null;
        }

        private bool CanUpdateReaderFirmware()
        {
            return _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.USB &&
                   _lockService.Ready &&
                   CurrentSelectedReaderFirmwareFile != null;
        }

        /// <summary>
        /// The only check that accepts any protocol. It instead rejects locks the service marks as
        /// unsupported, and it does not look at CurrentEcoLock itself.
        /// </summary>
        private bool CanUpdateFirmware()
        {
            return _lockService.CurrentSelectedCommunicator != null &&
                   _lockService.Ready &&
                   CurrentSelectedFirmwareFile != null &&
                   !_lockService.UnsupportedLockType;
        }

        /// <summary>
        /// Validates the file, then runs the main update with a progress model. It compares the
        /// firmware and bootloader versions read from CurrentEcoLock before and after the call, and
        /// chooses the dialog from the result flag and those comparisons.
        /// </summary>
        private async Task UpdateFirmware()
        {
            // On failure the validator has already shown its own dialog, and the method ends
            // without creating a progress model.
            if (DoesFileExistsAndIsCorrectType(CurrentSelectedFirmwareFile.FirmwareFilePath, FILETYPEFILTER))
            {
                // True unless the lock reports delivery condition. With no lock, ?. yields null,
                // ?? turns that into false, and the negation makes the flag true. The same flag
                // later decides whether a reconnect failure is shown.
                var waitForSiteKey = !(_lockService.CurrentEcoLock?.IsLockInDeliveryCondition() ?? false);

                // Set before the service call so the progress callback has a target from the first
                // report.
                FirmwareUpdate = new FirmwareUpdateViewModel();
                // This version, taken from the file, goes to the service. The dialogs instead
                // quote the versions read back from the lock.
                var fileFwVersion = _fileAccessService.GetVersion(CurrentSelectedFirmwareFile?.FirmwareFilePath);
                try
                {
                    string firmwareVersionNew;
                    string bootloaderVersionNew;

                    // Read before the update so they can be compared with what the lock reports
                    // afterwards.
                    string firmwareVersionOld = _lockService.CurrentEcoLock?.FirmwareVersion;

                    string bootloaderVersionOld = _lockService.CurrentEcoLock?.DeviceBootLoaderVersion;

                    var parameter = new FirmwareUpdateParameters()
                    {
                        FwFile = CurrentSelectedFirmwareFile?.FirmwareFilePath,
                        FwVersion = fileFwVersion, SkipIfAlreadyInstalled = false
                    };
                    // Progress arrives through the callback while this awaits.
                    // ConfigureAwait(true) resumes on the captured context, so the dialogs and the
                    // FirmwareUpdate reset run there.
                    var result = await _lockService.UpdateFirmwareAsync(
                        UpdateFirmwareModel,
                        parameter,
                        waitForSiteKey).ConfigureAwait(true);
                    // The lock is read again after the await, so the new versions come from
                    // whatever the service holds at that moment. A null lock here throws into the
                    // general catch.
                    firmwareVersionNew = _lockService.CurrentEcoLock.FirmwareVersion;
                    bootloaderVersionNew = _lockService.CurrentEcoLock.DeviceBootLoaderVersion;
                    // A true result selects the bootloader-aware messages. Examples: firmware 1.0
                    // to 1.1 with bootloader 2.0 to 2.1 reports both as updated. Firmware
                    // unchanged with bootloader 2.0 to 2.1 reports the firmware reinstalled and
                    // the bootloader updated. Both unchanged reports both as reinstalled.
                    if (result)
                    {
                        if (firmwareVersionOld != firmwareVersionNew && bootloaderVersionOld != bootloaderVersionNew)
                        {
                            await _uiManager.ShowMessage(new InformationDialogViewModel
                            {
                                Title = "Firmware and Bootloader update successful",
                                Message = "Firmware was successfully updated to Version " + firmwareVersionNew +
                                          "\nBootloader was succesfully updated to Version " + bootloaderVersionNew,
                                OkText = "OK"
                            });
                        }
                        else if (firmwareVersionNew == firmwareVersionOld && bootloaderVersionNew != bootloaderVersionOld)
                        {
                            await _uiManager.ShowMessage(new InformationDialogViewModel
                            {
                                Title = "Firmware and Bootloader update successful",
                                Message = "Firmware was successfully reinstalled to Version " + firmwareVersionNew +
                                          "\nBootloader was succesfully updated to Version " + bootloaderVersionNew,
                                OkText = "OK"
                            });
                        }
                        else if (firmwareVersionNew == firmwareVersionOld && bootloaderVersionNew == bootloaderVersionOld)
                        {
                            await _uiManager.ShowMessage(new InformationDialogViewModel
                            {
                                Title = "Firmware and bootloader reinstalled successful",
                                Message = "Firmware was successfully reinstalled to Version " + firmwareVersionNew +
                                          "\nBootloader was succesfully reinstalled to Version " + bootloaderVersionNew,
                                OkText = "OK"
                            });
                        }
                    }
                    else if (firmwareVersionOld != firmwareVersionNew)
                    {
                        // With a false result only the firmware versions are compared and the
                        // bootloader is not mentioned. A changed version reports an update; an
                        // equal one reports a reinstall.
                        await _uiManager.ShowMessage(new InformationDialogViewModel
                        {
                            Title = "Firmware update successful",
                            Message = "Firmware was successfully updated to Version " + firmwareVersionNew,
                            OkText = "OK"
                        });
                    }
                    else if (firmwareVersionNew == firmwareVersionOld)
                    {
                        await _uiManager.ShowMessage(new InformationDialogViewModel
                        {
                            Title = "Firmware reinstalled successful",
                            Message = "Firmware was successfully reinstalled to Version " + firmwareVersionNew,
                            OkText = "OK"
                        });
                    }
                }
                catch (LockDidNotReconnectException e)
                {
                    // When waitForSiteKey is true the method returns without a dialog, and the
                    // finally block still clears FirmwareUpdate.
                    _logger.LogError("Firmware update error", e);
                    if (waitForSiteKey)
                        return;
                    await _uiManager.ShowMessage(new InformationDialogViewModel()
                    {
                        Title = "Lock error",
                        Message = "Lock didn't reconnect after firmware update! Please reconnect manually.",
                        OkText = "OK"
                    });
                }
                catch (Exception e)
                {
                    // Every other exception, including one raised while reading versions
                    // afterwards, ends here with one generic dialog.
                    _logger.LogError("Firmware update error", e);
                    await _uiManager.ShowMessage(new InformationDialogViewModel()
                    {
                        Title = "Transmission error",
                        Message =
                            "Firmware file transmission error. Please check if the right firmware is selected and try again.",
                        OkText = "OK"
                    });
                }
                finally
                {
                    // Runs on success, on error and on the early return alike, which ends the
                    // progress display.
                    FirmwareUpdate = null;
                }
            }
        }

        /// <summary>
        /// Same shape as the reader update, with one more catch: NotSupportedException is reported
        /// as an invalid file rather than a transmission error. The success dialog quotes the
        /// version read from the file.
        /// </summary>
        private async Task UpdateHIDSEFirmware()
        {
            if (DoesFileExistsAndIsCorrectType(CurrentSelectedHIDSEFirmwareFile.FirmwareFilePath, HIDSEFILETYPEFILTER))
            {
                FirmwareUpdate = new FirmwareUpdateViewModel();
                var fileFwVersion = _fileAccessService.GetVersion(CurrentSelectedHIDSEFirmwareFile?.FirmwareFilePath);
                try
                {
                    await _lockService.UpdateHIDSEChip(
                        UpdateFirmwareModel,
                        new FirmwareUpdateParameters()
                        {
                                FwFile = CurrentSelectedHIDSEFirmwareFile?.FirmwareFilePath,
                                FwVersion = fileFwVersion, SkipIfAlreadyInstalled = false
                        }).ConfigureAwait(true);
                    await _uiManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "HID SE Chip update successful",
                        Message = "HID SE Chip was successfully updated to version " + fileFwVersion,
                        OkText = "OK"
                    });
                }
                catch (NotSupportedException e)
                {
                    // Must come before the general catch, because C# rejects a catch for a derived
                    // type placed after a catch for Exception.
                    _logger.LogError("HID SE Chip update error", e);
                    await _uiManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "File Error",
                        Message = "The Selected Firmware file is not valid. Please check if correct File is Selected",
                        OkText = "OK"
                    });
                }
                catch (Exception e)
                {
                    _logger.LogError("HID SE Chip update error", e);
                    await _uiManager.ShowMessage(new InformationDialogViewModel()
                    {
                        Title = "Transmission error",
                        Message =
                            "HID SE Chip firmware file transmission error. Please check if the right HID SE Chip firmware is selected and try again.",
                        OkText = "OK"
                    });
                }
                finally
                {
                    FirmwareUpdate = null;
                }
            }
        }

        /// <summary>
        /// On success it reports the file's version. Nothing is read back from the lock for this
        /// update.
        /// </summary>
        private async Task UpdateReaderFirmware()
        {
            if (DoesFileExistsAndIsCorrectType(CurrentSelectedReaderFirmwareFile.FirmwareFilePath,
                READERFILETYPEFILTER))
            {
                FirmwareUpdate = new FirmwareUpdateViewModel();
                var fileFwVersion = _fileAccessService.GetVersion(CurrentSelectedReaderFirmwareFile?.FirmwareFilePath);
                try
                {
                    await _lockService.UpdateReaderFirmwareAsync(
                        UpdateFirmwareModel,
                        new FirmwareUpdateParameters()
                        {
                                FwFile = CurrentSelectedReaderFirmwareFile?.FirmwareFilePath,
                                FwVersion = fileFwVersion, SkipIfAlreadyInstalled = false
                        }).ConfigureAwait(true);
                    await _uiManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "Reader update successful",
                        Message = "Reader was successfully updated to version " + fileFwVersion,
                        OkText = "OK"
                    });
                }
                catch (Exception e)
                {
                    _logger.LogError("Reader update error", e);
                    await _uiManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "Transmission error",
                        Message =
                            "Reader-firmware file transmission error. Please check if the right reader firmware is selected and try again.",
                        OkText = "OK"
                    });
                }
                finally
                {
                    FirmwareUpdate = null;
                }
            }
        }

        #region BLESilabs Firmware Update
        /// <summary>
        /// With the flag false, only the firmware file is checked; the bootloader parameters still
        /// carry CurrentSelectedBLEBootloader's path if there is one, and the flag tells the
        /// service whether to use them. With the flag true, the bootloader file must also pass its
        /// checks before anything is sent.
        /// </summary>
        private async Task UpdateBLESilabsFirmware(bool bleBootloaderUpdate)
        {
            // Stricter than DoesFileExistsAndIsCorrectType: besides existence and the .gbl
            // pattern, the file name must contain "ALFI_".
            if (DoesSilabsFileExistsAndIsCorrectType(CurrentSelectedBLESilabsFirmwareFile.FirmwareFilePath,
                SilabsBLEFILETYPEFILTER))
            {
                FirmwareUpdate = new FirmwareUpdateViewModel();
                var fileFwVersion = _fileAccessService.GetVersion(CurrentSelectedBLESilabsFirmwareFile?.FirmwareFilePath);
                try
                {
                    // Runs inside the try, so a null CurrentSelectedBLEBootloader, or a path that
                    // FileInfo rejects, reaches the catch and its transmission dialog. When a
                    // check fails, the user sees two dialogs: the validator's own and the one
                    // below.
                    if (bleBootloaderUpdate &&
                        !DoesSilabsBootloaderFileExistAndCorrectType(bleBootloaderUpdate,
                            CurrentSelectedBLEBootloader.FirmwareFilePath, SilabsBLEFILETYPEFILTER))
                    {
                        _logger.LogError("BLE with Bootloader update error: No BootloaderFile is selcted");
                        await _uiManager.ShowMessage(new InformationDialogViewModel()
                        {
                            Title = "Transmission error",
                            Message =
                                "BLE-firmware file transmission error. Please check if the right BLE firmware is selected and try again.",
                            OkText = "OK"
                        });
                        // Returning from inside the try still runs the finally block, so the
                        // progress model is cleared.
                        return;
                    }
                    
                    // One service call carries both files. The firmware parameters include the
                    // file's version; the bootloader parameters set none.
                    await _lockService.UpdateBLESilabsFirmwareAsync(
                        bleBootloaderUpdate,
                        UpdateFirmwareModel,
                        new FirmwareUpdateParameters()
                        {
                                FwFile = CurrentSelectedBLESilabsFirmwareFile?.FirmwareFilePath,
                                FwVersion = fileFwVersion, SkipIfAlreadyInstalled = false
                        },
                        new FirmwareUpdateParameters()
                        {
                                FwFile = CurrentSelectedBLEBootloader?.FirmwareFilePath,
                                SkipIfAlreadyInstalled = false
                        }).ConfigureAwait(true);
                    await _uiManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "BLE update successful",
                        Message = "BLE was successfully updated to version " + fileFwVersion,
                        OkText = "OK"
                    });
                }
                catch (Exception e)
                {
                    _logger.LogError("BLE update error", e);
                    await _uiManager.ShowMessage(new InformationDialogViewModel()
                    {
                        Title = "Transmission error",
                        Message =
                            "BLE-firmware file transmission error. Please check if the right BLE firmware is selected and try again.",
                        OkText = "OK"
                    });
                }
                finally
                {
                    FirmwareUpdate = null;
                }
            }
        }

        /// <summary>
        /// Shared by the Quintic and STM32WB commands. After the transfer it awaits
        /// RestartLockAfterFirmwareUpdatesAsync with the same progress callback, so a restart
        /// failure also ends in the transmission dialog with no success message. The Silabs path
        /// makes no restart call here.
        /// </summary>
        private async Task UpdateBLEFirmware(FirmwareFileViewModel bleFirmwareFile, string fileFilter)
        {
            if (DoesFileExistsAndIsCorrectType(bleFirmwareFile.FirmwareFilePath, fileFilter))
            {
                FirmwareUpdate = new FirmwareUpdateViewModel();
                var fwFileVersion = _fileAccessService.GetVersion(bleFirmwareFile?.FirmwareFilePath);
                try
                {
                    await _lockService.UpdateBLEFirmwareAsync(
                        UpdateFirmwareModel,
                        new FirmwareUpdateParameters()
                        {
                                FwFile = bleFirmwareFile?.FirmwareFilePath,
                                FwVersion = fwFileVersion, SkipIfAlreadyInstalled = false
                        }).ConfigureAwait(true);

                    await _lockService.RestartLockAfterFirmwareUpdatesAsync(UpdateFirmwareModel, true).ConfigureAwait(true);
                    await _uiManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "BLE update successful",
                        Message = "BLE was successfully updated to version " + fwFileVersion,
                        OkText = "OK"
                    });
                }
                catch (Exception e)
                {
                    _logger.LogError("BLE update error", e);
                    await _uiManager.ShowMessage(new InformationDialogViewModel()
                    {
                        Title = "Transmission error",
                        Message =
                            "BLE-firmware file transmission error. Please check if the right BLE firmware is selected and try again.",
                        OkText = "OK"
                    });
                }
                finally
                {
                    FirmwareUpdate = null;
                }
            }
        }

        /// <summary>
        /// Returns true at once when no bootloader update is requested. There is no empty-path
        /// check: FileInfo throws on a null or empty path, and the catch in UpdateBLESilabsFirmware
        /// handles that.
        /// </summary>
        private bool DoesSilabsBootloaderFileExistAndCorrectType(bool bootloaderUpdate, string filePathBootloader,
            string filter)
        {
            if (bootloaderUpdate)
            {
                // The filter is "description|pattern", so index 1 is the pattern, for example
                // "*.gbl", which the file's extension must match after the "*".
                var extension = filter.Split("|")[1];

                var bootloaderFile = new FileInfo(filePathBootloader);

                // FileInfo.Extension includes the dot, and the comparison is case-sensitive.
                // Example: "boot.gbl" gives ".gbl", which matches "*.gbl", while "boot.GBL" fails.
                if (!bootloaderFile.Exists || extension != "*" + bootloaderFile.Extension)
                {
                    _uiManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "Incorrect File",
                        Message = "The provided Silabs Bootloader file was not correct. Please provide a " +
                                  extension + " file",
                        OkText = "OK"
                    });
                    return false;
                }

                else
                {
                    // The name is the text after the last backslash of the path as given. Example:
                    // "D:\fw\MO_boot.gbl" yields "MO_boot.gbl", which passes the case-sensitive
                    // substring test, while "mo_boot.gbl" fails. A path with only forward slashes
                    // stays whole, and the test then runs on the full path.
                    var pathParts = bootloaderFile.ToString().Split(@"\");
                    var fileName = pathParts[pathParts.Length - 1];

                    if (!fileName.Contains("MO_"))
                    {
                        _uiManager.ShowMessage(new InformationDialogViewModel
                        {
                            Title = "Incorrect File",
                            Message = "The provided Silabs Bootloader Name file was not correct.",
                            OkText = "OK"
                        });
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Makes three checks in order, each with its own dialog and a false result: empty path,
        /// then existence plus the pattern after "|", then a file name containing "ALFI_". Example:
        /// "C:\fw\ALFI_app.gbl" passes all three; "C:\fw\app.gbl" fails only the last.
        /// </summary>
        private bool DoesSilabsFileExistsAndIsCorrectType(string filePathFirmware, string filter)
        {
            var extension = filter.Split("|")[1];
            

            if (string.IsNullOrEmpty(filePathFirmware))
            {
                _uiManager.ShowMessage(new InformationDialogViewModel
                {
                    Title = "No File provided",
                    Message = "Please provide a " + extension + " file",
                    OkText = "OK"
                });
                return false;
            }

            var firmwareFile = new FileInfo(filePathFirmware);

            if (!firmwareFile.Exists || extension != "*" + firmwareFile.Extension)
            {
                _uiManager.ShowMessage(new InformationDialogViewModel
                {
                    Title = "Incorrect File",
                    Message = "The provided Silabs Firmware file was not correct. Please provide a " + extension +
                              " file",
                    OkText = "OK"
                });
                return false;
            }

            else
            {
                var pathParts = firmwareFile.ToString().Split(@"\");
                var fileName = pathParts[pathParts.Length - 1];

                if (!fileName.Contains("ALFI_"))
                {
                    _uiManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "Incorrect File",
                        Message = "The provided Silabs Firmware Name file was not correct.",
                        OkText = "OK"
                    });
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Empty path, missing file or wrong extension each show a dialog without awaiting it and
        /// return false. The callers then skip the update silently. Example: for "Firmware File
        /// (*.enc)|*.enc", the pattern is "*.enc", and only a file such as "x.enc" passes.
        /// </summary>
        private bool DoesFileExistsAndIsCorrectType(string filePath, string filter)
        {
            // Index 1 exists only because every filter constant here contains exactly one "|".
            var extension = filter.Split("|")[1];
            if (string.IsNullOrEmpty(filePath))
            {
                _uiManager.ShowMessage(new InformationDialogViewModel
                {
                    Title = "No File provided",
                    Message = "Please provide a " + extension + " file",
                    OkText = "OK"
                });
                return false;
            }

            var file = new FileInfo(filePath);
            // The pattern is "*" followed by the extension, e.g. "*.enc".
            if (!file.Exists || extension != "*" + file.Extension)
            {
                _uiManager.ShowMessage(new InformationDialogViewModel
                {
                    Title = "Incorrect File",
                    Message = "The provided file was not correct. Please provide a " + extension + " file",
                    OkText = "OK"
                });
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null or empty dialog result leaves the list and the selection unchanged. Otherwise the
        /// previous custom entry is removed and a new one, whose Name is the full path, goes to
        /// index 0. Selecting it also records it as the last selection, so later rebuilds keep it
        /// chosen.
        /// </summary>
        private void SelectFile()
        {
            var newFile = _uiManager.SelectFile(FILETYPEFILTER);
            if (string.IsNullOrEmpty(newFile))
            {
                return;
            }

            if (_customFirmware != null)
            {
                AvailableFirmwareFiles.Remove(_customFirmware);
            }

            _customFirmware = new FirmwareFileViewModel {Name = newFile, FirmwareFilePath = newFile};
            AvailableFirmwareFiles.Insert(0, _customFirmware);
            CurrentSelectedFirmwareFile = _customFirmware;
        }

        /// <summary>
        /// Same steps as SelectFile, for the reader list and its .dat filter.
        /// </summary>
        private void SelectReaderFile()
        {
            var newFile = _uiManager.SelectFile(READERFILETYPEFILTER);
            if (string.IsNullOrEmpty(newFile))
            {
                return;
            }

            if (_customReaderFirmware != null)
            {
                AvailableReaderFirmwareFiles.Remove(_customReaderFirmware);
            }

            _customReaderFirmware = new FirmwareFileViewModel {Name = newFile, FirmwareFilePath = newFile};
            AvailableReaderFirmwareFiles.Insert(0, _customReaderFirmware);
            CurrentSelectedReaderFirmwareFile = _customReaderFirmware;
        }

        /// <summary>
        /// Same steps as SelectFile, for the HID SE list.
        /// </summary>
        private void SelectHIDSEFile()
        {
            var newFile = _uiManager.SelectFile(HIDSEFILETYPEFILTER);
            if (string.IsNullOrEmpty(newFile))
            {
                return;
            }

            if (_customHIDSEFirmware != null)
            {
                AvailableHIDSEFirmwareFiles.Remove(_customHIDSEFirmware);
            }

            _customHIDSEFirmware = new FirmwareFileViewModel {Name = newFile, FirmwareFilePath = newFile};
            AvailableHIDSEFirmwareFiles.Insert(0, _customHIDSEFirmware);
            CurrentSelectedHIDSEFirmwareFile = _customHIDSEFirmware;
        }

        /// <summary>
        /// Same steps as SelectFile, for the Silabs list. The name check on "ALFI_" happens only at
        /// update time, not here.
        /// </summary>
        private void SelectBLESilabsFile()
        {
            var newFile = _uiManager.SelectFile(SilabsBLEFILETYPEFILTER);
            if (string.IsNullOrEmpty(newFile))
            {
                return;
            }

            if (_customBleSilabsFirmware != null)
            {
                AvailableBLESilabsFirmwareFiles.Remove(_customBleSilabsFirmware);
            }

            _customBleSilabsFirmware = new FirmwareFileViewModel {Name = newFile, FirmwareFilePath = newFile};
            AvailableBLESilabsFirmwareFiles.Insert(0, _customBleSilabsFirmware);
            CurrentSelectedBLESilabsFirmwareFile = _customBleSilabsFirmware;
        }

        /// <summary>
        /// Same steps as SelectFile, for the STM32WB list.
        /// </summary>
        private void SelectBLESTM32WBFile()
        {
            var newFile = _uiManager.SelectFile(STM32WBBLEFILETYPEFILTER);
            if (string.IsNullOrEmpty(newFile))
            {
                return;
            }

            if (_customBleSTM32WBFirmware != null)
            {
                AvailableBLESTM32WBFirmwareFiles.Remove(_customBleSTM32WBFirmware);
            }

            _customBleSTM32WBFirmware = new FirmwareFileViewModel {Name = newFile, FirmwareFilePath = newFile};
            AvailableBLESTM32WBFirmwareFiles.Insert(0, _customBleSTM32WBFirmware);
            CurrentSelectedBleSTM32WBFirmwareFile = _customBleSTM32WBFirmware;
        }

        /// <summary>
        /// Same steps as SelectFile, for the bootloader list. The "MO_" name check happens only
        /// when a bootloader update runs.
        /// </summary>
        private void SelectBLEBootLoaderFile()
        {
            var newFile = _uiManager.SelectFile(BLEBootloaderTYPEFILTER);
            if (string.IsNullOrEmpty(newFile))
            {
                return;
            }

            if (_customBleBootloader != null)
            {
                AvailableBLEBootLoaderUpdate.Remove(_customBleBootloader);
            }

            _customBleBootloader = new FirmwareFileViewModel {Name = newFile, FirmwareFilePath = newFile};
            AvailableBLEBootLoaderUpdate.Insert(0, _customBleBootloader);
            CurrentSelectedBLEBootloader = _customBleBootloader;
        }

        /// <summary>
        /// Same steps as SelectFile, for the Quintic list and its .bin filter.
        /// </summary>
        private void SelectBLEQuinticFile()
        {
            var newFile = _uiManager.SelectFile(QuinticBLEFILETYPEFILTER);
            if (string.IsNullOrEmpty(newFile))
            {
                return;
            }

            if (_customBleQuinticFirmware != null)
            {
                AvailableBLEQuinticFirmwareFiles.Remove(_customBleQuinticFirmware);
            }

            _customBleQuinticFirmware = new FirmwareFileViewModel {Name = newFile, FirmwareFilePath = newFile};
            AvailableBLEQuinticFirmwareFiles.Insert(0, _customBleQuinticFirmware);
            CurrentSelectedBLEQuinticFirmwareFile = _customBleQuinticFirmware;
        }

        /// <summary>
        /// Progress callback passed to every service call. It writes only while FirmwareUpdate
        /// exists, so progress that arrives after the finally block has cleared the model is
        /// dropped instead of dereferencing null. It does not switch threads itself.
        /// </summary>
        private void UpdateFirmwareModel(FirmwareUpdateProgress progress)
        {
            if (FirmwareUpdate != null)
            {
                FirmwareUpdate.CurrentStatus = progress.StatusText;
                FirmwareUpdate.CurrentPercentage = progress.ProgressPercentage;
            }
        }

        /// <summary>
        /// Rebuilds the main list for the given lock, then every other list, and ends with
        /// _uiManager.Refresh(). When the lock's type has firmware, entries are named by version,
        /// and the first entry is chosen if no earlier choice can be restored. Otherwise every type
        /// in LockTypeToName contributes entries, and the selection is cleared if no earlier choice
        /// can be restored.
        /// </summary>
        private void UpdateFirmwareSelection(EcoLock ecoLock)
        {
            AvailableFirmwareFiles.Clear();

            // A lock whose type has no entry in LockFirmwaresByType takes the all-types branch,
            // just like a null lock.
            if (ecoLock != null &&
                _fileAccessService.LockFirmwaresByType.TryGetValue(ecoLock.LockType, out var availableFirmwares))
            {
                availableFirmwares.ForEach(x =>
                    AvailableFirmwareFiles.Add(new FirmwareFileViewModel
                    {
                        Name = x.Version,
                        FirmwareFilePath = x.FirmwareFile.FullName
                    }));
                // The custom entry is inserted after sorting so it always stays first.
                AvailableFirmwareFiles.SortObservableCollection();

                if (_customFirmware != null)
                {
                    AvailableFirmwareFiles.Insert(0, _customFirmware);
                }

                // The earlier choice is restored only if the rebuilt list Contains it. Version
                // entries are new objects on each rebuild, so whether they match depends on
                // FirmwareFileViewModel's equality. The custom entry is the same instance that was
                // reinserted.
                if (_lastSelectedFirmwareFile != null &&
                    AvailableFirmwareFiles.Contains(_lastSelectedFirmwareFile))
                {
                    // Looking the entry up through IndexOf selects the list's own instance, which
                    // can differ from _lastSelectedFirmwareFile when equality is value-based.
                    CurrentSelectedFirmwareFile =
                        AvailableFirmwareFiles[AvailableFirmwareFiles.IndexOf(_lastSelectedFirmwareFile)];
                }
                else
                {
                    CurrentSelectedFirmwareFile = AvailableFirmwareFiles.FirstOrDefault();
                }
            }
            else
            {
                // Each pair supplies both the key to look up and the Name prefix. Example: a type
                // named "X" with firmware version "1.2" becomes "X | 1.2".
                foreach (var lockTypeToName in EcoLockTypeConverter.LockTypeToName)
                {
                    if (_fileAccessService.LockFirmwaresByType.TryGetValue(lockTypeToName.Key,
                        out var availableFirmwaresForType))
                    {
                        availableFirmwaresForType.ForEach(x =>
                            AvailableFirmwareFiles.Add(new FirmwareFileViewModel
                            {
                                Name = lockTypeToName.Value + " | " + x.Version,
                                FirmwareFilePath = x.FirmwareFile.FullName
                            }));
                    }
                }

                AvailableFirmwareFiles.SortObservableCollection();

                if (_customFirmware != null)
                {
                    AvailableFirmwareFiles.Insert(0, _customFirmware);
                }

                if (_lastSelectedFirmwareFile != null &&
                    AvailableFirmwareFiles.Contains(_lastSelectedFirmwareFile))
                {
                    CurrentSelectedFirmwareFile =
                        AvailableFirmwareFiles[AvailableFirmwareFiles.IndexOf(_lastSelectedFirmwareFile)];
                }
                else
                {
                    // Unlike the per-lock branch, there is no fallback to the first entry, so
                    // without a lock nothing is selected until the user picks a file.
                    CurrentSelectedFirmwareFile = null;
                }
            }


            // These lists do not depend on the lock. They are rebuilt from the service's shared
            // lists on every call.
            RefreshBleQuinticFirmwareFiles();
            RefreshBleSilabsFirmware();
            RefreshBleBootloaderFiles();
            RefreshBleSTM32WBFirmwareFiles();
            RefreshReaderFirmwareFiles();
            RefreshHIDSEFirmwareFiles();
            _uiManager.Refresh();
        }

        /// <summary>
        /// Clears the list, adds version entries, sorts, puts the custom entry first, and then
        /// restores the last choice or falls back to the first entry, which is null for an empty
        /// list.
        /// </summary>
        private void RefreshBleSTM32WBFirmwareFiles()
        {
            AvailableBLESTM32WBFirmwareFiles.Clear();
            _fileAccessService.BleSTM32WBFirmware.ForEach(x => AvailableBLESTM32WBFirmwareFiles.Add(new FirmwareFileViewModel
            {
                Name = x.Version,
                FirmwareFilePath = x.FirmwareFile.FullName
            }));

            AvailableBLESTM32WBFirmwareFiles.SortObservableCollection();
            if (_customBleSTM32WBFirmware != null)
            {
                AvailableBLESTM32WBFirmwareFiles.Insert(0, _customBleSTM32WBFirmware);
            }

            if (_lastSelectedBLESTM32WBFirmwareFile != null &&
                AvailableBLESTM32WBFirmwareFiles.Contains(_lastSelectedBLESTM32WBFirmwareFile))
            {
                // Assigns the remembered object itself, not the list element that Contains
                // matched. The other refresh methods below do the same.
                CurrentSelectedBleSTM32WBFirmwareFile = _lastSelectedBLESTM32WBFirmwareFile;
            }
            else
            {
                CurrentSelectedBleSTM32WBFirmwareFile = AvailableBLESTM32WBFirmwareFiles.FirstOrDefault();
            }
        }

        /// <summary>
        /// Same steps as RefreshBleSTM32WBFirmwareFiles, for the reader list.
        /// </summary>
        private void RefreshReaderFirmwareFiles()
        {
            AvailableReaderFirmwareFiles.Clear();
            _fileAccessService.ReaderFirmwares.ForEach(x => AvailableReaderFirmwareFiles.Add(new FirmwareFileViewModel
            {
                Name = x.Version,
                FirmwareFilePath = x.FirmwareFile.FullName
            }));

            AvailableReaderFirmwareFiles.SortObservableCollection();
            if (_customReaderFirmware != null)
            {
                AvailableReaderFirmwareFiles.Insert(0, _customReaderFirmware);
            }

            if (_lastSelectedReaderFirmwareFile != null &&
                AvailableReaderFirmwareFiles.Contains(_lastSelectedReaderFirmwareFile))
            {
                CurrentSelectedReaderFirmwareFile = _lastSelectedReaderFirmwareFile;
            }
            else
            {
                CurrentSelectedReaderFirmwareFile = AvailableReaderFirmwareFiles.FirstOrDefault();
            }
        }

        /// <summary>
        /// Same steps as RefreshBleSTM32WBFirmwareFiles, for the HID SE list.
        /// </summary>
        private void RefreshHIDSEFirmwareFiles()
        {
            AvailableHIDSEFirmwareFiles.Clear();
            _fileAccessService.HIDSEFirmwares.ForEach(x => AvailableHIDSEFirmwareFiles.Add(new FirmwareFileViewModel
            {
                Name = x.Version,
                FirmwareFilePath = x.FirmwareFile.FullName
            }));

            AvailableHIDSEFirmwareFiles.SortObservableCollection();
            if (_customHIDSEFirmware != null)
            {
                AvailableHIDSEFirmwareFiles.Insert(0, _customHIDSEFirmware);
            }

            if (_lastSelectedHIDSEFirmwareFile != null &&
                AvailableHIDSEFirmwareFiles.Contains(_lastSelectedHIDSEFirmwareFile))
            {
                CurrentSelectedHIDSEFirmwareFile = _lastSelectedHIDSEFirmwareFile;
            }
            else
            {
                CurrentSelectedHIDSEFirmwareFile = AvailableHIDSEFirmwareFiles.FirstOrDefault();
            }
        }

        /// <summary>
        /// Same steps as RefreshBleSTM32WBFirmwareFiles, for the bootloader list.
        /// </summary>
        private void RefreshBleBootloaderFiles()
        {
            AvailableBLEBootLoaderUpdate.Clear();
            _fileAccessService.BleBootloader.ForEach(x => AvailableBLEBootLoaderUpdate.Add(new FirmwareFileViewModel
            {
                Name = x.Version,
                FirmwareFilePath = x.FirmwareFile.FullName
            }));

            AvailableBLEBootLoaderUpdate.SortObservableCollection();
            if (_customBleBootloader != null)
            {
                AvailableBLEBootLoaderUpdate.Insert(0, _customBleBootloader);
            }

            if (_lastSelectedBLEBootloader != null &&
                AvailableBLEBootLoaderUpdate.Contains(_lastSelectedBLEBootloader))
            {
                CurrentSelectedBLEBootloader = _lastSelectedBLEBootloader;
            }
            else
            {
                CurrentSelectedBLEBootloader = AvailableBLEBootLoaderUpdate.FirstOrDefault();
            }
        }

        /// <summary>
        /// Same steps as RefreshBleSTM32WBFirmwareFiles, for the Quintic list.
        /// </summary>
        private void RefreshBleQuinticFirmwareFiles()
        {
            AvailableBLEQuinticFirmwareFiles.Clear();
            _fileAccessService.BleQuinticFirmwares.ForEach(x => AvailableBLEQuinticFirmwareFiles.Add(new FirmwareFileViewModel
            {
                Name = x.Version,
                FirmwareFilePath = x.FirmwareFile.FullName
            }));

            AvailableBLEQuinticFirmwareFiles.SortObservableCollection();
            if (_customBleQuinticFirmware != null)
            {
                AvailableBLEQuinticFirmwareFiles.Insert(0, _customBleQuinticFirmware);
            }

            if (_lastSelectedBLEQuinticFirmwareFile != null &&
                AvailableBLEQuinticFirmwareFiles.Contains(_lastSelectedBLEQuinticFirmwareFile))
            {
                CurrentSelectedBLEQuinticFirmwareFile = _lastSelectedBLEQuinticFirmwareFile;
            }
            else
            {
                CurrentSelectedBLEQuinticFirmwareFile = AvailableBLEQuinticFirmwareFiles.FirstOrDefault();
            }
        }

        /// <summary>
        /// Same steps as RefreshBleSTM32WBFirmwareFiles, for the Silabs list.
        /// </summary>
        private void RefreshBleSilabsFirmware()
        {
            AvailableBLESilabsFirmwareFiles.Clear();
            _fileAccessService.BleSilabsFirmwares.ForEach(x => AvailableBLESilabsFirmwareFiles.Add(new FirmwareFileViewModel
            {
                Name = x.Version,
                FirmwareFilePath = x.FirmwareFile.FullName
            }));

            AvailableBLESilabsFirmwareFiles.SortObservableCollection();
            if (_customBleSilabsFirmware != null)
            {
                AvailableBLESilabsFirmwareFiles.Insert(0, _customBleSilabsFirmware);
            }

            if (_lastSelectedBLESilabsFirmwareFile != null &&
                AvailableBLESilabsFirmwareFiles.Contains(_lastSelectedBLESilabsFirmwareFile))
            {
                CurrentSelectedBLESilabsFirmwareFile = _lastSelectedBLESilabsFirmwareFile;
            }
            else
            {
                CurrentSelectedBLESilabsFirmwareFile = AvailableBLESilabsFirmwareFiles.FirstOrDefault();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Handles FileAccessService's LockFirmwareChanged. Invoke blocks the raising thread until
        /// the rebuild has run on the UI thread, and the rebuild uses the service's current lock
        /// rather than anything carried by the event.
        /// </summary>
        private void FirmwareUpdatedEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => { UpdateFirmwareSelection(_lockService.CurrentEcoLock); });
        }

        /// <summary>
        /// Rebuilds the lists synchronously on the dispatcher, then sets the capability flags on
        /// the raising thread. No lock clears every flag, DoBLEBootloaderUpdate included. A passive
        /// lock copies its own flags. Any other status clears the reader, HID SE and BLE flags and
        /// the chip type, but leaves both bootloader flags unchanged.
        /// </summary>
        public void EcoLockChangedEventHandler(object sender, EcoLockChangedEvent e)
        {
            Application.Current.Dispatcher.Invoke(() => { UpdateFirmwareSelection(e.EcoLock); });
            if (e.EcoLock == null)
            {
                ReaderUpdatePossible = false;
                HIDSEUpdatePossible = false;
                BleUpdatePossible = false;
                BLEChipType = BLEChipType.None;
                BLEBootloaderUpdatePossible = false;
                DoBLEBootloaderUpdate = false;
                return;
            }

            // Passive is the only status whose flags are copied. DoBLEBootloaderUpdate is not
            // touched on this path.
            if (e.EcoLock.LockStatus == EcoLockStatus.Passive)
            {
                ReaderUpdatePossible = e.EcoLock.ReaderUpdatePossible;
                BleUpdatePossible = e.EcoLock.BleUpdatePossible;
                BLEChipType = e.EcoLock.BLEChipType;
                HIDSEUpdatePossible = e.EcoLock.HIDSEUpdatePossible;
                BLEBootloaderUpdatePossible = e.EcoLock.BLEBootLoaderUpdatePossible;
                return;
            }

            ReaderUpdatePossible = false;
            HIDSEUpdatePossible = false;
            BleUpdatePossible = false;
            BLEChipType = BLEChipType.None;
        }

        #endregion
    }
}
