/*
 * Code-behind for the auto mode view; its one handler opens a button's context menu on click.
 */
using System.Windows.Controls;
using LORRIVEX.EcoLockConfigurator.ViewModel.AutoMode;

namespace LORRIVEX.EcoLockConfigurator.View
{
    public partial class AutoModeView : UserControl
    {
        public AutoModeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Enables the menu and anchors it at the clicked button before opening it; sender must be
        /// a Button that has a ContextMenu.
        /// </summary>
        void ItemExtendButton(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsEnabled = true;
            (sender as Button).ContextMenu.PlacementTarget = (sender as Button); 
            (sender as Button).ContextMenu.IsOpen = true;
        }
    }
}
