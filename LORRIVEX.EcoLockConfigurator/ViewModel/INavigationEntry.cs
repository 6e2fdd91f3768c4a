namespace LORRIVEX.EcoLockConfigurator.ViewModel;

/// <summary>
/// A page of the navigation bar.
/// </summary>
public interface INavigationEntry
{
    string NavigationName { get; }

    /// <summary>
    /// Name of the EFontAwesomeIcon shown beside the name.
    /// </summary>
    string FaIconName { get; }
}
