using System.Windows;
using System.Windows.Controls;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

namespace LORRIVEX.EcoLockConfigurator.View.Dialogs;

/// <summary>
/// Base of the dialog views. A dialog view derives from it: its XAML root is
/// <c>&lt;dialogs:BaseDialogUserControl x:Class="LORRIVEX.EcoLockConfigurator.View.Dialogs.XDialogView"
/// xmlns:dialogs="clr-namespace:LORRIVEX.EcoLockConfigurator.View.Dialogs"&gt;</c>, its code-behind is
/// <c>public partial class XDialogView : BaseDialogUserControl</c> calling InitializeComponent().
/// The dialog view model becomes its DataContext; the view closes through the view model's
/// commands (CloseDialog) or the window's CloseCommand.
/// </summary>
public class BaseDialogUserControl : UserControl
{
    /// <summary>
    /// Shows this view in a DialogWindow and returns when the window is closed.
    /// </summary>
    public Task ShowDialog(BaseDialogViewModel viewModel)
    {
        var window = new DialogWindow();
        window.ViewModel = new DialogWindowViewModel(window) { Title = viewModel.Title, Content = this };
        DataContext = viewModel;
        viewModel.CloseDialogAction = window.Close;

        // Owner only when the main window is shown, e.g. not for messages before startup ends.
        if (Application.Current.MainWindow is { IsVisible: true } owner && owner != window)
        {
            window.Owner = owner;
        }

        window.ShowDialog();
        return Task.CompletedTask;
    }
}
