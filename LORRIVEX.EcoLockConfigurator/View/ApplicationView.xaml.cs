/*
 * Code-behind for the main window: it receives its view model and the UI manager through
 * constructor injection and asks the user to confirm before closing.
 */
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.Utils;
using LORRIVEX.EcoLockConfigurator.ViewModel;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;
using Microsoft.Win32;
using System.IO.Ports;
using System.Windows.Controls;
namespace LORRIVEX.EcoLockConfigurator.View
{
    public partial class ApplicationView
    {
        private IUIManager _uiManager;

        public ApplicationView(ApplicationViewModel applicationViewModel, IUIManager uiManager)
        {
            // DataContext is set before InitializeComponent so the XAML bindings find the view
            // model as they are created.
            DataContext = applicationViewModel;
            _uiManager = uiManager;

            InitializeComponent();
        }

        /// <summary>
        /// Declining sets e.Cancel to keep the window open; WPF reads Cancel after this handler
        /// returns, so it only takes effect if the decline command runs inside ShowMessage.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _uiManager.ShowMessage(new ConfirmationDialogViewModel()
            {
                Title = "Close Application",
                Message = $"Are you sure you want to exit? Unsaved changes will be lost.",
                AcceptText = "OK",
                CancelText = "Cancel",
                CommandToExecuteByDecline = new EcoLockConfigurator.Common.RelayCommand(_ =>
                {
                    e.Cancel = true;
                })
            });
        }
    }
}
