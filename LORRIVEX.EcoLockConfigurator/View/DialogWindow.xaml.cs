/*
 * Window that hosts a dialog view model; assigning ViewModel also makes it the DataContext, so the
 * window's bindings follow each new assignment.
 */
using System.Windows;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

namespace LORRIVEX.EcoLockConfigurator.View
{
    public partial class DialogWindow
    {
        private DialogWindowViewModel mViewModel;

        public DialogWindowViewModel ViewModel
        {
            get { return this.mViewModel; }
            set
            {
                this.mViewModel = value;
                this.DataContext = this.mViewModel;
            }
        }

        public DialogWindow()
        {
            this.InitializeComponent();
        }
    }
}
