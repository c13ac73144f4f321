using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for AddConnectionDialogView.xaml
    /// </summary>
    public partial class AddConnectionDialogView : UserControl
    {
        public AddConnectionDialogView()
        {
            InitializeComponent();
        }

        /// <summary>A PasswordBox does not bind its password: it is handed to the view model as typed.</summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is AddConnectionDialogViewModel viewModel)
                viewModel.Password = ((PasswordBox)sender).Password;
        }
    }
}
