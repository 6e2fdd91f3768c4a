/*
 * Code-behind of the configuration tab; InitializeComponent loads its XAML layout.
 */
using System.Windows.Controls;

namespace LORRIVEX.EcoLockConfigurator.View.LockMode;

public partial class ConfigurationTabView : UserControl
{
    public ConfigurationTabView()
    {
        InitializeComponent();
    }
}
