/*
 * Holds the main window's state: the navigation entries and the selected one, the navigation bar's
 * enabled flag, the application status and a version string. The constructor hands itself to the
 * UI manager and subscribes to that manager's NavigationBarChangedEvent, so the manager can switch
 * the bar's enabled flag later. It also registers for status messages on the messenger, so other
 * code can replace the shown status. A command opens a third-party licenses dialog through the
 * same UI manager.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Input;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.Messaging;
using LORRIVEX.EcoLockConfigurator.Messaging.Messages;
using LORRIVEX.EcoLockConfigurator.ViewModel.About;
using LORRIVEX.EcoLockConfigurator.ViewModel.Common;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;
using Microsoft.Extensions.Logging;

namespace LORRIVEX.EcoLockConfigurator.ViewModel;

public class ApplicationViewModel : ViewModelBase
{
    private readonly ILogger _logger;
    private readonly IMessenger _messenger;
    private INavigationEntry _currentNavigationEntry;
    private IUIManager _uIManager;
    private bool _navigationBarEnabled = true;
    private ApplicationStatusViewModel _applicationStatus = DEFAULT_Status;
    private ThirdPartyLicensesViewModel _licensesViewModel;

    public ICommand ThirdPartyLicensesDialogCommand { get; private set; }
    public ObservableCollection<INavigationEntry> NavigationEntries { get; }

    public ApplicationStatusViewModel ApplicationStatus
    {
        get => _applicationStatus;

        set {
            _applicationStatus = value;
            OnPropertyChanged(nameof(ApplicationStatus));
        }
    }

    public INavigationEntry CurrentNavigationEntry
    {
        get => _currentNavigationEntry;
        set
        {
            if (_currentNavigationEntry != value) {
                _currentNavigationEntry = value;
                OnPropertyChanged(nameof(CurrentNavigationEntry));
            }
        }
    }
    public string Version
    {
        get {
            // Cuts build metadata after '+' from the informational version, e.g. "1.4.0+build5"
            // becomes "v1.4.0"; a version without '+' is only prefixed with "v".
            string version = Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
            int metadataIndex = version.IndexOf("+");
            version = metadataIndex >= 0 ? version[..metadataIndex] : version;
            return $"v{version}";
        }
    }

    public bool NavigationBarEnabled
    {
        get => _navigationBarEnabled;
        set
        {
            if (_navigationBarEnabled != value) {
                _navigationBarEnabled = value;
                OnPropertyChanged(nameof(NavigationBarEnabled));
            }
        }
    }

    public ApplicationViewModel(IList<INavigationEntry> navigationEntries,
        ILogger<ApplicationViewModel> logger,
        IUIManager uIManager,
        IMessenger messenger,
        ThirdPartyLicensesViewModel thirdPartyLicensesViewModel)
    {
        NavigationEntries = new(navigationEntries);
        // Selects the first entry, or null when the injected list is empty.
        CurrentNavigationEntry = NavigationEntries.FirstOrDefault();
        _logger = logger;
        _uIManager = uIManager;
        // Gives the UI manager a back-reference to this view model.
        _uIManager.ApplicationViewModel = this;
        _uIManager.NavigationBarChangedEvent += UiManagerChangeNavigationBar;
        _messenger = messenger;
        // Status updates are received under the "ApplicationStatus" token.
        _messenger.Register<ApplicationStatusUpdateMessage>(this, UpdateApplicationStatus, "ApplicationStatus");
        _licensesViewModel = thirdPartyLicensesViewModel;
        ThirdPartyLicensesDialogCommand = new RelayCommand((_) => ShowThirdPartyDialog());
    }

    private void UiManagerChangeNavigationBar(object sender, EventArgs e)
    {
        // The current value is read from the manager because the event arguments carry no state.
        NavigationBarEnabled = _uIManager.NavigationBarEnabled;
    }

    private void UpdateApplicationStatus(ApplicationStatusUpdateMessage message)
    {
 
        // A message with null Info resets to the default status instead of storing null.
        if (message.Info is null) {
            ApplicationStatus = DEFAULT_Status;
            return;
        } 
        ApplicationStatus = message.Info;
      
    }

    private void ShowThirdPartyDialog()
    {
        // Wraps the injected licenses view model in a dialog view model and shows it through the
        // UI manager.
        _uIManager.ShowMessage(new ThirdPartyLicenseDialogViewModel(_licensesViewModel)
        {
            Title = "External software licenses",
            OkText = "OK",
        });
    }

    /// <summary>
    /// One static instance serves as both the initial status and the reset value, so every reset
    /// assigns this same object.
    /// </summary>
    static ApplicationStatusViewModel DEFAULT_Status = new ApplicationStatusViewModel()
    {
        Info = "ok",
        ShowActive = false
    };
}
