using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common;

/// <summary>
/// The connected lock in normal mode. DateTime starts at the lock's clock as read and is moved on
/// by the lock mode page's clock timer.
/// </summary>
public class LockViewModel : ViewModelBase, ILockViewModel
{
    private DateTime _dateTime;

    public LockViewModel(EcoLock ecoLock)
    {
        EcoLock = ecoLock;
        _dateTime = ecoLock.DateTime;
    }

    /// <summary>
    /// The lock as read (serial number, versions, locker number, ...).
    /// </summary>
    public EcoLock EcoLock { get; }

    public string LockTypeName => EcoLockTypeConverter.GetDescriptionFromInt(EcoLock.LockType);

    public DateTime DateTime
    {
        get => _dateTime;
        set
        {
            _dateTime = value;
            OnPropertyChanged();
        }
    }
}
