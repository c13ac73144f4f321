using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Interaction logic for AddGovernanceConnectionView.xaml
    /// </summary>
    public partial class AddGovernanceConnectionView : UserControl
    {
        /// <summary>
        /// Loads the XAML only; controls are bound to the view model by name.
        /// </summary>
        public AddGovernanceConnectionView()
        {
            InitializeComponent();
        }

        /// <summary>A PasswordBox does not bind its password: it is handed to the view model as typed.</summary>
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is AddGovernanceConnectionViewModel viewModel)
                viewModel.Password = ((PasswordBox)sender).Password;
        }
    }
}
