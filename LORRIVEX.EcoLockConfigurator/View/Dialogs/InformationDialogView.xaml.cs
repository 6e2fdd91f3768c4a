/*
 * Code-behind of the information dialog; InitializeComponent loads its XAML layout.
 */
namespace LORRIVEX.EcoLockConfigurator.View.Dialogs;

public partial class InformationDialogView : BaseDialogUserControl
{
    public InformationDialogView()
    {
        InitializeComponent();
    }
}
