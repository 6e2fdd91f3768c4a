/*
 * Lock mode view code-behind; its constructor only loads the content declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using LORRIVEX.EcoLockConfigurator.Settings;
using LORRIVEX.EcoLockConfigurator.View.Dialogs;

namespace LORRIVEX.EcoLockConfigurator.View {
        /// <summary>
        /// Interaktionslogik für LockModeView.xaml
        /// </summary>
    public partial class LockModeView : UserControl {

        public LockModeView()
        {
            // Elements named in the markup can be used only after this call.
            InitializeComponent();
        }

    }
}
