namespace LORRIVEX.EcoLockConfigurator.ViewModel.AutoMode;

/// <summary>
/// A screen of the auto mode page (see AutoModeState).
/// </summary>
public interface IAutoModeViewModel
{
}
