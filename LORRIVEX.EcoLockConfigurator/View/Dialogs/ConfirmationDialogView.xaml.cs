/*
 * Code-behind of the confirmation dialog; InitializeComponent loads its XAML layout.
 */
namespace LORRIVEX.EcoLockConfigurator.View.Dialogs;

public partial class ConfirmationDialogView : BaseDialogUserControl
{
    public ConfirmationDialogView()
    {
        InitializeComponent();
    }
}
