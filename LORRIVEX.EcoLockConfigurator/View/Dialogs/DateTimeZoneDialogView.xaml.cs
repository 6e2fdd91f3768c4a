/*
 * Dialog code-behind whose constructor only builds its visual tree from the XAML markup.
 */
namespace LORRIVEX.EcoLockConfigurator.View.Dialogs;

/// <summary>
/// Interaktionslogik für DateTimeZoneDialogView.xaml
/// </summary>
public partial class DateTimeZoneDialogView : BaseDialogUserControl
{
    public DateTimeZoneDialogView()
    {
        InitializeComponent();
    }
}
