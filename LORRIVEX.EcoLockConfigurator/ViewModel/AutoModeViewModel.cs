/*
 * Navigation page for auto mode that switches between a settings view and an active view, both
 * injected and given this object as their Parent. StartAutoMode shows the active view, maximizes
 * the window, disables navigation and starts the helper. It passes the helper a callback that asks
 * the user whether to retry a failed firmware update. EndAutoMode waits for the helper to stop,
 * then restores the window state, re-enables navigation and returns to the settings view.
 */
using FontAwesome5;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode;
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.ViewModel.AutoMode;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

namespace LORRIVEX.EcoLockConfigurator.ViewModel;

public class AutoModeViewModel : ViewModelBase, INavigationEntry
{
    private readonly IUIManager _uiManager;
    /// <summary>
    /// Slots are indexed by casting AutoModeState values, one slot per state used here.
    /// </summary>
    private readonly IAutoModeViewModel[] _views = new IAutoModeViewModel[2];

    public string NavigationName => "Auto Mode";

    public string FaIconName => EFontAwesomeIcon.Solid_Play.ToString();

    private IAutoModeViewModel _currentView;
    private bool _doSound = true;
    private readonly AutoModeHelper _autoModeHelper;

    public AutoModeViewModel(AutoModeSettingsViewModel autoModeSettingsViewModel,
        ActiveAutoModeViewModel activeAutoModeViewModel,
        AutoModeHelper autoModeHelper,
        IUIManager uIManager)
    {
        // Each child view gets this object as Parent.
        _views[(int)AutoModeState.AutoModeSettings] = autoModeSettingsViewModel;
        autoModeSettingsViewModel.Parent = this;
        _views[(int)AutoModeState.ActiveAutoMode] = activeAutoModeViewModel;
        activeAutoModeViewModel.Parent = this;
        CurrentView = _views[(int)AutoModeState.AutoModeSettings];
        _autoModeHelper = autoModeHelper;
        _uiManager = uIManager;
    }

    public IAutoModeViewModel CurrentView
    {
        get => _currentView;
        set
        {
            if (value != _currentView) {
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }
    }

    public bool DoSound
    {
        get => _doSound;
        set
        {
            if (value != _doSound) {
                _doSound = value;
                OnPropertyChanged(nameof(DoSound));
            }
        }
    }

    public void StartAutoMode()
    {
        CurrentView = _views[(int)AutoModeState.ActiveAutoMode];
        _uiManager.Maximize();
        _uiManager.NavigationEnabled(false);
        // The helper receives a function that takes a retry action; the confirmation dialog's
        // command invokes that action.
        _autoModeHelper.StartAutoModeAsync((retry) => OpenRetryUpdateDialog(retry));
    }

    public async Task EndAutoMode()
    {
        // ConfigureAwait(true) resumes on the captured context, so the window and navigation calls
        // below run on the context the method started on.
        await _autoModeHelper.EndAutoMode().ConfigureAwait(true);
        _uiManager.ResetLastWindowState();
        _uiManager.NavigationEnabled(true);
        CurrentView = _views[(int)AutoModeState.AutoModeSettings];
    }

    private void OpenRetryUpdateDialog(Action callBack)
    {
        _uiManager.ShowMessage(new ConfirmationDialogViewModel()
        {
            Message = "Firmware Update failed, try again?",
            Title = "AutoMode Update Error",
            AcceptText = "OK",
            CancelText = "Cancel",
            CommandToExecute = new RelayCommand((_) => { callBack.Invoke(); })
        });
    }
}
