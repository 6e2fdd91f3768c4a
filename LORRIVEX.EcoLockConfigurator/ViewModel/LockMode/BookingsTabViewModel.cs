/*
 * Reads the four booking logs of the selected lock through EcoLockService, wraps each list in its
 * own booking view model, and shows one at a time through BookingsViewModel, from which the
 * displayed list can be exported to CSV. Each read command is created on first use and is enabled
 * only while the selected communicator uses the G7 serial-over-PEC-accessory protocol and the
 * service reports Ready. The read-and-store-all path reads the four lists in a fixed order, asks
 * once for a folder, and then sends every list through ExportBookings with that folder. The busy
 * cursor is set before each lengthy step and cleared in finally blocks.
 */
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.Settings;
using LORRIVEX.EcoLockConfigurator.ViewModel.Common.Bookings;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using LORRIVEX.EcoLockConfigurator.Persistence;
using LORRIVEX.EcoLockConfigurator.Utils;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.LockMode
{
    /// <summary>
    /// Acts as one tab of the lock mode screen, and TabName supplies its caption.
    /// </summary>
    public class BookingsTabViewModel : ViewModelBase, ILockModeTabEntry
    {
        public string TabName => "Bookings";

        /// <summary>
        /// Supplies the selected communicator and readiness for the enable checks, the booking
        /// reads, and CurrentEcoLock.LockerNumber, which is stored with every list that is read.
        /// </summary>
        private readonly EcoLockService _lockService;

        private readonly IUIManager _uiManager;
        private readonly ILogger _logger;

        /// <summary>
        /// Holds whichever booking view model was read last. PropertyChanged is raised only when a
        /// different instance is assigned, so assigning the same object again does not refresh
        /// bindings.
        /// </summary>
        public IBookingViewModel BookingsViewModel
        {
            get => _bookingsViewModel;
            set
            {
                if (_bookingsViewModel != value)
                {                          
                    _bookingsViewModel = value;
                    OnPropertyChanged(nameof(BookingsViewModel));
                }
            }
        }

        /// <summary>
        /// Each command is created on first access and cached in a field at the end of the class,
        /// so every binding gets the same instance.
        /// </summary>
        public ICommand ReadBookingsCommand
        {
            get
            {
                if (_readBookingsCommand == null)
                {
                    _readBookingsCommand = new RelayCommand
                    (
                        async _ => await ReadBookings(),
                        _ => CanReadBookings()
                    );
                }
                return _readBookingsCommand;
            }
        }

        public ICommand ReadSystemBookingsCommand
        {
            get
            {
                if (_readSystemBookingsCommand == null)
                {
                    _readSystemBookingsCommand = new RelayCommand
                    (
                        async _ => await ReadSystemBookings(),
                        _ => CanReadBookings()
                    );
                }
                return _readSystemBookingsCommand;
            }
        }

        public ICommand ReadErrorBookingsCommand
        {
            get
            {
                if (_readErrorBookingsCommand == null)
                {
                    _readErrorBookingsCommand = new RelayCommand
                    (
                        async _ => await ReadErrorBookings(),
                        _ => CanReadBookings()
                    );
                }
                return _readErrorBookingsCommand;
            }
        }

        public ICommand ReadHiddenBookingsCommand
        {
            get
            {
                if (_readHiddenBookingsCommand == null)
                {
                    _readHiddenBookingsCommand = new RelayCommand
                    (
                        async _ => await ReadHiddenBookings(),
                        _ => CanReadBookings()
                    );
                }
                return _readHiddenBookingsCommand;
            }
        }

        public ICommand ReadAndStoreAllBookingsCommand
        {
            get
            {
                if (_readAndStoreAllBookingsCommand == null)
                {
                    _readAndStoreAllBookingsCommand = new RelayCommand(

                        async _ => await ReadAndStoreAllBookings(),
                             _ => CanReadBookings()
                             );
                }
                return _readAndStoreAllBookingsCommand;
            }
        }
        /// <summary>
        /// Passing two nulls makes ExportBookings use the list currently shown. The command is
        /// enabled only after a read has filled BookingsViewModel, because ExportBookings
        /// dereferences that property without its own null check.
        /// </summary>
        public ICommand ExportBookingsCommand
        {
            get
            {
                if (_exportBookingsCommand == null)
                {
                    _exportBookingsCommand = new RelayCommand
                    (
                        async _ => await ExportBookings(null,null),
                        _ => BookingsViewModel != null
                    );
                }
                return _exportBookingsCommand;
            }
        }

        /// <summary>
        /// Copied once from the ExtendedOptions setting in the constructor. The setter raises no
        /// PropertyChanged, so later assignments are not pushed to bindings.
        /// </summary>
        public bool ShowExportErrorAndHiddenBookings { get; set; }

        public BookingsTabViewModel(EcoLockService lockService, IUIManager uIManager, IOptions<AppConfig> config, ILogger<BookingsTabViewModel> logger)
        {
            _lockService = lockService;
            _uiManager = uIManager;
            _logger = logger;
            ShowExportErrorAndHiddenBookings = config.Value.ExtendedOptions;
        }

        private bool CanReadBookings()
        {
            // Both conditions must hold. With no selected communicator, the null-conditional
            // yields null, the comparison is false, and every read command is disabled.
            return _lockService.CurrentSelectedCommunicator?.Protocol == CommunicationProtocol.G7SerialOverPECAccessory && _lockService.Ready;
        }

        private async Task ReadBookings()
        {
            try
            {
                _uiManager.SetMouseCursorBusy();
                // ConfigureAwait(true) resumes on the calling context, so the assignment below,
                // which raises PropertyChanged, runs there. Read errors are not caught here; the
                // finally clears the cursor and the exception leaves the method.
                List<LockBooking> bookings = await _lockService.ReadBookingsAsync().ConfigureAwait(true);
                BookingsViewModel = new BookingsViewModel(bookings, _lockService.CurrentEcoLock.LockerNumber);
            }
            finally
            {
                _uiManager.SetMouseCursorBusy(false);
            }
        }

        private async Task ReadSystemBookings()
        {
            try
            {
                _uiManager.SetMouseCursorBusy();
                List<SystemBooking> bookings = await _lockService.ReadSystemBookingsAsync().ConfigureAwait(true);
                BookingsViewModel = new SystemBookingsViewModel(bookings, _lockService.CurrentEcoLock.LockerNumber);
            }
            finally
            {
                _uiManager.SetMouseCursorBusy(false);
            }
        }

        private async Task ReadErrorBookings()
        {
            try
            {
                _uiManager.SetMouseCursorBusy();
                List<ErrorBooking> bookings = await _lockService.ReadErrorBookingsAsync().ConfigureAwait(true);
                BookingsViewModel = new ErrorBookingsViewModel(bookings, _lockService.CurrentEcoLock.LockerNumber);
            }
            finally
            {
                _uiManager.SetMouseCursorBusy(false);
            }
        }

        private async Task ReadHiddenBookings()
        {
            try
            {
                _uiManager.SetMouseCursorBusy();
                List<HiddenBooking> bookings = await _lockService.ReadHiddenBookingsAsync().ConfigureAwait(true);
                // If the service returns null, an empty list is used instead, so the view model
                // always receives a list.
                BookingsViewModel = new HiddenBookingsViewModel(bookings ?? new(), _lockService.CurrentEcoLock.LockerNumber);
            }
            finally
            {
                _uiManager.SetMouseCursorBusy(false);
            }
        }

        private async Task ReadAndStoreAllBookings()
        {
            // Set only on the cancel branch, so the success message in finally stays suppressed
            // even though no exception occurred.
            bool saveCancelByUser = false;
            // Set only when all four files were written, so a failed read or export shows no
            // success message.
            bool saved = false;
            try
            {
                //Serial readings
                _uiManager.SetMouseCursorBusy();
                // The four reads run one after another, each awaited before the next starts. If
                // any read throws, the remaining reads, the folder dialog and all exports are
                // skipped, and the finally only resets the cursor.
                List<LockBooking> rasAndAllBookings = await _lockService.ReadBookingsAsync().ConfigureAwait(true);
                IBookingViewModel rasAndAllBookingsView = new BookingsViewModel(rasAndAllBookings, _lockService.CurrentEcoLock.LockerNumber);

                List<SystemBooking> systemBookings = await _lockService.ReadSystemBookingsAsync().ConfigureAwait(true);
                IBookingViewModel systemBookingsView = new SystemBookingsViewModel(systemBookings, _lockService.CurrentEcoLock.LockerNumber);

                List<ErrorBooking> errorBookings = await _lockService.ReadErrorBookingsAsync().ConfigureAwait(true);
                IBookingViewModel errorBookingsView = new ErrorBookingsViewModel(errorBookings, _lockService.CurrentEcoLock.LockerNumber);

                List<HiddenBooking> hiddenBookings = await _lockService.ReadHiddenBookingsAsync().ConfigureAwait(true);
                IBookingViewModel hiddenBookingsView = new HiddenBookingsViewModel(hiddenBookings ?? new(), _lockService.CurrentEcoLock.LockerNumber);

                //Storage Folder Management            
                string folderPath = null;
                using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
                {
                    // For locker 5 the argument is "Read&StoreAllBookings5". The generated name is
                    // appended to the chosen folder, so the exports receive a path below the
                    // selected folder rather than the folder itself.
                    string fileName = FileNameProvider.GetExportFileName("Read&StoreAllBookings" + _lockService.CurrentEcoLock.LockerNumber);
                    folderDialog.ShowNewFolderButton = true;
                    if (folderDialog.ShowDialog() == DialogResult.OK)
                    {
                        folderPath = folderDialog.SelectedPath;
                        folderPath = folderPath + "\\" + fileName;
                    }
                }

                // folderPath stays null unless the folder dialog returned OK, and a null path
                // selects the cancel branch.
                if (folderPath != null)
                {
                    //Store
                    saved = await ExportBookings(rasAndAllBookingsView, folderPath);
                    // &= on bool does not short-circuit, so every later export still runs even
                    // after an earlier one returned false. saved ends true only if all four return
                    // true; for example, true, false, true, true gives false.
                    saved &= await ExportBookings(systemBookingsView, folderPath);
                    saved &= await ExportBookings(errorBookingsView, folderPath);
                    saved &= await ExportBookings(hiddenBookingsView, folderPath);
                }
                else
                {
                    await _uiManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "Read & strore all Bookings",
                        Message = "Storage process canceled by the user",
                        OkText = "OK"
                    }).ConfigureAwait(false);

                    saveCancelByUser = true;
                }

                //Open Windows Explorer Window
                if (Directory.Exists(folderPath))
                {                                          
                    // Directory.Exists returns false for a null path, so nothing opens after a
                    // cancel. Explorer opens only when the combined folder-and-name path exists as
                    // a directory.
                    Process.Start("explorer.exe", folderPath);
                }
            }
            finally
            {
                //Inform user that files were stored
                if (!saveCancelByUser && saved)
                {
                    // Shown whenever all four exports returned true and the user did not cancel,
                    // even if a later step such as starting Explorer threw.
                    await _uiManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "Read & strore all Bookings",
                        Message = "Files saved successfully ",
                        OkText = "OK"
                    }).ConfigureAwait(false);
                }

                //Turn off Busy cursor
                _uiManager.SetMouseCursorBusy(false);
            }

        }

        /// <summary>
        /// A null bookingToPrint means "export the view currently shown". folderPath is used only
        /// when bookingToPrint is given. The export command only runs while BookingsViewModel is
        /// non-null. Returns true when the file was written.
        /// </summary>
        private async Task<bool> ExportBookings(IBookingViewModel bookingToPrint, string folderPath)
        {
            string path = string.Empty;
            IBookingViewModel bookingsToPrint = BookingsViewModel;

            //Creates the storage dialog
            if (bookingToPrint == null) //Export when is not in read&store all functionality
            {
                bookingsToPrint = BookingsViewModel;
                // The suggested name starts with the locker number, an underscore, the view
                // model's Name and another underscore. For locker 5 and Name N, the argument is
                // "5_N_".
                path = _uiManager.SelectFileToSave(CSVFileWriter.CSVFILTER, FileNameProvider.GetExportFileName(BookingsViewModel.LockerNumber.ToString() + "_" + BookingsViewModel.Name + "_"));
            }
            else
            {
                bookingsToPrint = bookingToPrint;
                // Builds the same kind of prefix from the given view model and also passes
                // folderPath. Each of the four exports calls SelectFileToSave again, and an empty
                // result skips that file.
                path = _uiManager.SelectFileToSave(CSVFileWriter.CSVFILTER, FileNameProvider.GetExportFileName(bookingToPrint.LockerNumber.ToString() + "_" + bookingToPrint.Name + "_"), folderPath);
            }

            //Export
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    _uiManager.SetMouseCursorBusy();
                    // Because of ConfigureAwait(false), the code after this await, including the
                    // finally that clears the cursor, may run off the calling context.
                    await bookingsToPrint.ExportToCSV(path).ConfigureAwait(false);
                    return true;
                }

                catch (Exception ex)
                {
                    // A failed write is logged at information level with its path and reported to
                    // the user as an access problem. It is turned into a false result instead of
                    // propagating. The finally clears the cursor either way, and in the
                    // read-and-store-all path this also clears the cursor that method had set.
                    _logger.LogInformation(ex, "Error while exporting bookings to CSV file: {Path}", path);
                    await _uiManager.ShowMessage(new InformationDialogViewModel
                    {
                        Title = "File Error",
                        Message = "Can't access " + path,
                        OkText = "OK"
                    }).ConfigureAwait(false);
                }
                finally
                {
                    _uiManager.SetMouseCursorBusy(false);
                }
            }

            return false;
        }
              
    /// <summary>
    /// Backing field for BookingsViewModel. It stays null until the first successful read, which
    /// keeps the export command disabled.
    /// </summary>
    private IBookingViewModel _bookingsViewModel;
        private RelayCommand _readBookingsCommand;
        private RelayCommand _readSystemBookingsCommand;
        private RelayCommand _readErrorBookingsCommand;
        private RelayCommand _readHiddenBookingsCommand;
        private RelayCommand _readAndStoreAllBookingsCommand;
        private RelayCommand _exportBookingsCommand;


        
    }
}
