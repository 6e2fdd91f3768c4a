/*
 * Declares the UI services that view models call instead of handling windows themselves. It covers
 * modal messages (one overload per dialog view model type), file and folder pickers that return a
 * path, the busy cursor, window state and navigation between items.
 */
using LORRIVEX.EcoLockConfigurator.ViewModel;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

namespace LORRIVEX.EcoLockConfigurator.Managers
{
    /// <summary>
    /// Central place for dialogs, file pickers, the cursor, the window state and navigation.
    /// </summary>
    public interface IUIManager
    {
        ApplicationViewModel ApplicationViewModel { set; }
        event EventHandler NavigationBarChangedEvent;
        /// <summary>
        /// AutoModeSettingsViewModel sets this to AUTOMODE right after switching to CONFIGURATION,
        /// recording the item it came from.
        /// </summary>
        NavigationItemType LastNavigationItem { get; set; }
        bool NavigationBarEnabled { get; set; }

        Task ShowMessage(InformationDialogViewModel viewModel);
        Task ShowMessage(ConfirmationDialogViewModel viewModel);
        Task ShowMessage(DateTimePickerDialogViewModel viewModel);
        Task ShowMessage(DateTimeZoneDialogViewModel viewModel);
        Task ShowMessage(InputDialogViewModel viewModel);
        Task ShowMessage(ThirdPartyLicenseDialogViewModel viewModel);

        string SelectFile(string filter = null);
        string SelectFileToSave(string filter = null, string filename = null, string folderPath = null);
        string SelectFolderToSave(string filter = null, string folderName = null, string folderPath = null);
        void SetMouseCursorBusy(bool isBusy = true);
        void Maximize();
        void ResetLastWindowState();
        void Refresh();
        void NavigationEnabled(bool value = false);
        void SwitchNavigationItem(NavigationItemType itemType);
    }
}
