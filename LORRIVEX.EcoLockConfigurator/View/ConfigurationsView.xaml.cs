/*
 * Code-behind for the configurations list: a button click opens that button's context menu, and a
 * column header click asks the view model to sort by that column.
 */
using System.Windows;
using System.Windows.Controls;
using LORRIVEX.EcoLockConfigurator.ViewModel;
using LORRIVEX.EcoLockConfigurator.ViewModel.AutoMode;
using DataGrid = System.Windows.Controls.DataGrid;

namespace LORRIVEX.EcoLockConfigurator.View
{
    public partial class ConfigurationsView : UserControl
    {
        public ConfigurationsView()
        {
            InitializeComponent();
        }

        void ItemExtendButton(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsEnabled = true;
            (sender as Button).ContextMenu.PlacementTarget = (sender as Button);
            (sender as Button).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The header's Tag holds the sort key passed to StartSorting; DataContext must be a
        /// ConfigurationsViewModel, or the cast throws.
        /// </summary>
        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            var name = (sender as GridViewColumnHeader).Tag.ToString();
            ((ConfigurationsViewModel)DataContext).StartSorting(name);
        }
    }
}
