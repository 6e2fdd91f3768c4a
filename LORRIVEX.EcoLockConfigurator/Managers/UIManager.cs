/*
 * Gathers the desktop interactions the view models need behind IUIManager: modal dialogs chosen by
 * the type of their view model, open and save pickers for files and folders, the wait cursor, the
 * main window's state and the navigation bar. Maximize stores the window state that
 * ResetLastWindowState later restores, so the two are meant to be called as a pair. The navigation
 * bar's enabled flag is kept here and announced through NavigationBarChangedEvent.
 * SwitchNavigationItem changes the selection on the ApplicationViewModel, which has to be assigned
 * before that call.
 */
using LORRIVEX.EcoLockConfigurator.View.Dialogs;
using LORRIVEX.EcoLockConfigurator.ViewModel;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;
using Microsoft.Win32;
using System.Threading.Tasks;
using System;
using System.Windows;
using System.Windows.Input;
using System.IO;

namespace LORRIVEX.EcoLockConfigurator.Managers
{
    public class UIManager : IUIManager
    {
        /// <summary>
        /// Window state from before the last Maximize call. Until Maximize runs it holds the enum
        /// default, Normal, which ResetLastWindowState would then apply.
        /// </summary>
        private WindowState _lastWindowState;

        /// <summary>
        /// Write-only from outside. SwitchNavigationItem reads it, so it must be set before
        /// navigation is switched.
        /// </summary>
        public ApplicationViewModel ApplicationViewModel { private get; set; }
        public event EventHandler NavigationBarChangedEvent;
        public NavigationItemType LastNavigationItem { get; set; }
        public bool NavigationBarEnabled { get; set; }

        /// <summary>
        /// Each overload picks the dialog view that matches the view model's type and returns the
        /// task that the view's ShowDialog gives back.
        /// </summary>
        public System.Threading.Tasks.Task ShowMessage(InformationDialogViewModel viewModel)
        {
            return new InformationDialogView().ShowDialog(viewModel);
        }

        public System.Threading.Tasks.Task ShowMessage(ConfirmationDialogViewModel viewModel)
        {
            return new ConfirmationDialogView().ShowDialog(viewModel);
        }

        public System.Threading.Tasks.Task ShowMessage(DateTimePickerDialogViewModel viewModel)
        {
            return new DateTimePickerDialogView().ShowDialog(viewModel);
        }

        public System.Threading.Tasks.Task ShowMessage(DateTimeZoneDialogViewModel viewModel)
        {
            return new DateTimeZoneDialogView().ShowDialog(viewModel);
        }

        public System.Threading.Tasks.Task ShowMessage(InputDialogViewModel viewModel)
        {
            return new InputDialogView().ShowDialog(viewModel);
        }

        public System.Threading.Tasks.Task ShowMessage(ThirdPartyLicenseDialogViewModel viewModel)
        {
            return new ThirdPartyLicensesDialogView().ShowDialog(viewModel);
        }

        /// <summary>
        /// Opens a dialog window to select a file
        /// </summary>
        /// <param name="filter">Filter to show only files of a special type (e.g. all png files)</param>
        /// <returns></returns>
        public string SelectFile(string filter = null)
        {
            OpenFileDialog openFileDialog = new()
            {

            };

            // Without a filter the dialog keeps its default and lists every file.
            if (filter != null)
            {
                openFileDialog.Filter = filter;
            }

            // ShowDialog returns a nullable bool and only true counts as a choice, so cancelling
            // or closing the window gives null.
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }

            return null;
        }

        /// <summary>
        /// With folderPath set, no dialog is shown and filter is not used: filename "answers" with
        /// folderPath "C:\Out" gives "C:\Out\answers.csv". Without folderPath, the save dialog
        /// opens with filename proposed and returns null on cancel.
        /// </summary>
        public string SelectFileToSave(string filter = null, string filename = null, string folderPath = null)
        {
            //Automatikban der Answerfile wird in einer Ordner gespeichert: 
            if (folderPath != null)
            {
                filename = filename + ".csv";
                return Path.Combine(folderPath, filename);
            }
            SaveFileDialog saveFileDialog = new()
            {

            };

            if (filter != null)
            {
                saveFileDialog.Filter = filter;
            }

            saveFileDialog.FileName = filename;

            if (saveFileDialog.ShowDialog() == true)
            {
                return saveFileDialog.FileName;
            }

            return null;
        }

        public string SelectFolderToSave(string filter = null, string folderName = null, string folderPath = null)
        {
            // A dialog is shown only when folderPath is not null; folderPath is tested for null
            // and not otherwise read, and filter is not used.
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                //Automaik Save Folder
                if (folderPath != null)
                {
                    var path = "";
                    // The proposed folder is created on the desktop, so folderName "Run1" gives
                    // "<desktop>\Run1", and the browser opens with it selected. If the desktop's
                    // drive root is missing, path stays empty and the dialog opens without a
                    // preselection.
                    string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    bool desktopDriveExists = Directory.Exists(Directory.GetDirectoryRoot(desktopPath));
                    if (desktopDriveExists == true)
                    {
                        //Create a new folder which showen in the browserdialog -> auto
                        path = desktopPath + "\\" + folderName;
                        Directory.CreateDirectory(path);
                        dialog.SelectedPath = path;
                    }
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        var selectedPath = dialog.SelectedPath;
                        // The chosen folder counts as the proposed one when its last
                        // backslash-separated segment equals folderName, compared
                        // case-sensitively.
                        var selectedPathParts = dialog.SelectedPath.Split("\\");
                        var lastEntry = selectedPathParts[selectedPathParts.Length - 1];
                        if (lastEntry == folderName)
                        {
                            return selectedPath;
                        }
                        //Delete wrong created folder
                        else
                        {
                            // If another folder was chosen, the suggested folder is deleted again,
                            // unless it was not created or something was put into it meanwhile.
                            if (Directory.Exists(path) && !Directory.EnumerateFileSystemEntries(path).Any())
                            {
                                Directory.Delete(path);
                            }
                            return dialog.SelectedPath;
                        }
                    }
                    return null;
                }
                return null;
            }
        }


        public void SetMouseCursorBusy(bool isBusy = true)
        {
            // Invoke runs the change on the UI thread and blocks until it is done, so callers on
            // background threads can use it too. OverrideCursor applies to the whole application
            // until it is reset with isBusy set to false.
            Application.Current.Dispatcher.Invoke(() => 
            {
                if (isBusy)
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                }
                else
                {
                    Mouse.OverrideCursor = null;
                }
            });
        }

        public void Maximize()
        {
            _lastWindowState = Application.Current.MainWindow.WindowState;
            Application.Current.MainWindow.WindowState = WindowState.Maximized;
        }

        public void ResetLastWindowState()
        {
            Application.Current.MainWindow.WindowState = _lastWindowState;
        }

        public void Refresh()
        {
            // Makes WPF re-query CanExecute for every command. Like the cursor change, it is
            // marshalled to the UI thread.
            Application.Current.Dispatcher.Invoke(CommandManager.InvalidateRequerySuggested);
        }

        /// <summary>
        /// The default argument disables: NavigationEnabled() turns the bar off and
        /// NavigationEnabled(true) turns it on. The property is set before the event is raised, so
        /// handlers see the new value.
        /// </summary>
        public void NavigationEnabled(bool value = false)
        {
            NavigationBarEnabled = value;
            NavigationBarChangedEvent(this, null);
        }

        public void SwitchNavigationItem(NavigationItemType itemType)
        {
            // The enum's integer value is used as a list index, so NavigationEntries must be
            // ordered to match NavigationItemType. For example, an item with value 2 selects the
            // third entry.
            ApplicationViewModel.CurrentNavigationEntry = ApplicationViewModel.NavigationEntries[(int)itemType];
        }
    }
}
