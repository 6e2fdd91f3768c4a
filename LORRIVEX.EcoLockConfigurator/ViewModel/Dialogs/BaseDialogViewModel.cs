using System;
using System.Diagnostics.Contracts;
using System.Windows;
using LORRIVEX.EcoLockConfigurator.Common;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

/// <summary>
/// Base for dialogs that close themselves; the dialog control registers its close function through
/// CloseDialogAction.
/// </summary>
public class BaseDialogViewModel : ViewModelBase
{
    //The DialogControl binds to this Action to register its close
    //function for handling it when the process is finished and
    //waiting for closing the dialog.
    private Action _closeDialogAction;

    public string Title { get; set; }

    public Action CloseDialogAction { set => _closeDialogAction = value; }

    /// <summary>
    /// Does nothing when no close action has been registered, so calling it before the control
    /// binds is harmless.
    /// </summary>
    public void CloseDialog()
    {
        _closeDialogAction?.Invoke();
    }
}
