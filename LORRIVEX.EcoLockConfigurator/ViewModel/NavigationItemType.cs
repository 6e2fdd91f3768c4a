namespace LORRIVEX.EcoLockConfigurator.ViewModel;

/// <summary>
/// Index of a page in the navigation bar, in the order the INavigationEntry classes are
/// registered in App.ConfigureServices.
/// </summary>
public enum NavigationItemType
{
    LOCKMODE,
    AUTOMODE,
    CONFIGURATION
}
