namespace LORRIVEX.EcoLockConfigurator.ViewModel.LockMode;

/// <summary>
/// A tab of the lock mode page.
/// </summary>
public interface ILockModeTabEntry
{
    string TabName { get; }
}
