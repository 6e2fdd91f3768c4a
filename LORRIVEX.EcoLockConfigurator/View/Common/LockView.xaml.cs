/*
 * Code-behind for the lock view; its constructor only builds the XAML-defined components.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace LORRIVEX.EcoLockConfigurator.View.Common;

public partial class LockView
{

    public LockView()
    {
        InitializeComponent();
    }
}
