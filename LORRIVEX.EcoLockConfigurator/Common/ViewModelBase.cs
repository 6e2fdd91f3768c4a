using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LORRIVEX.EcoLockConfigurator.Common;

/// <summary>
/// Base of all view models: raises PropertyChanged for the bindings of the views.
/// </summary>
public class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
