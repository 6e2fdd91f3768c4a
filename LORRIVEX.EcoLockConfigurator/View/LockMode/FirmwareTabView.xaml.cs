/*
 * Code-behind of the firmware tab; InitializeComponent loads its XAML layout.
 */
using System.Windows.Controls;

namespace LORRIVEX.EcoLockConfigurator.View.LockMode;

public partial class FirmwareTabView : UserControl
{
    public FirmwareTabView()
    {
        InitializeComponent();
    }
}
