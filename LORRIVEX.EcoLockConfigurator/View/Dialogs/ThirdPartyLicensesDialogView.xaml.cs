using System.Diagnostics;
using System.Windows.Navigation;

namespace LORRIVEX.EcoLockConfigurator.View.Dialogs;

public partial class ThirdPartyLicensesDialogView : BaseDialogUserControl
{
    public ThirdPartyLicensesDialogView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Opens a license link in the default browser; a hyperlink outside a navigation window does
    /// nothing on its own.
    /// </summary>
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }
}
