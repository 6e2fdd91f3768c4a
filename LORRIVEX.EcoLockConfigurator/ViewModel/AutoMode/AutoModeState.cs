namespace LORRIVEX.EcoLockConfigurator.ViewModel.AutoMode;

/// <summary>
/// The screens of the auto mode page; the values index AutoModeViewModel's two-slot array.
/// </summary>
public enum AutoModeState
{
    AutoModeSettings = 0,
    ActiveAutoMode = 1
}
