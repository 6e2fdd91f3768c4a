/*
 * Holds the title, content and close-button settings for a dialog window, with a close command
 * that closes the window passed to the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORRIVEX.EcoLockConfigurator.Common;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

public class DialogWindowViewModel : ViewModelBase
{
    private readonly Window mWindow;
    public string Title { get; set; }

    public Control Content { get; set; }

    public ICommand CloseCommand { get; set; }

    public bool ShowCloseButton { get; set; }

    public DialogWindowViewModel(Window window)
    {
        mWindow = window;

        CloseCommand = new RelayCommand(_ => mWindow.Close());
    }
}
