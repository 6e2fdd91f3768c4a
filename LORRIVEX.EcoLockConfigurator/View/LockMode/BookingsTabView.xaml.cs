/*
 * Bookings tab code-behind; the constructor only loads the XAML, so the tab's content comes
 * entirely from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using LORRIVEX.EcoLockConfigurator.Settings;
using LORRIVEX.EcoLockConfigurator.View.Dialogs;


namespace LORRIVEX.EcoLockConfigurator.View.LockMode;

/// <summary>
/// Interaktionslogik für BookingsTabView.xaml
/// </summary>
public partial class BookingsTabView : UserControl
{
    public BookingsTabView()
    {
        InitializeComponent();
    }
}
