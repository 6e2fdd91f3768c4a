/*
 * Code-behind of the date and time picker dialog, layout from XAML.
 */
namespace LORRIVEX.EcoLockConfigurator.View.Dialogs;

public partial class DateTimePickerDialogView : BaseDialogUserControl
{
    public DateTimePickerDialogView()
    {
        InitializeComponent();
    }
}
