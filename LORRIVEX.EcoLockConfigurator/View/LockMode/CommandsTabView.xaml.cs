/*
 * Code-behind of the commands tab; InitializeComponent loads its XAML layout.
 */
using System.Windows.Controls;

namespace LORRIVEX.EcoLockConfigurator.View.LockMode;

public partial class CommandsTabView : UserControl
{
    public CommandsTabView()
    {
        InitializeComponent();
    }
}
