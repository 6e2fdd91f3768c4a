namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common;

/// <summary>
/// The connected lock as shown in lock mode: a lock in normal mode or in its bootloader.
/// </summary>
public interface ILockViewModel
{
}
