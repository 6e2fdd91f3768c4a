/*
 * Code-behind of the input dialog; InitializeComponent loads its XAML layout.
 */
namespace LORRIVEX.EcoLockConfigurator.View.Dialogs;

public partial class InputDialogView : BaseDialogUserControl
{
    public InputDialogView()
    {
        InitializeComponent();
    }
}
