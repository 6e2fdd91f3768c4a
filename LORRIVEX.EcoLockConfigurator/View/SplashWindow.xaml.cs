/*
 * Splash window code-behind; the constructor only builds the window from XAML.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace LORRIVEX.EcoLockConfigurator.View {
    public partial class SplashWindow : Window {

        public SplashWindow()
        {
            InitializeComponent();
        }
    }

}
