using MahApps.Metro.Controls;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using PasswordBox = System.Windows.Controls.PasswordBox;

namespace Cyrenex.SPMigrator.WPF.App.Controls.DBServerLogin
{
    /// <summary>
    /// Interaction logic for DBServerLoginView.xaml
    /// </summary>
    public partial class DBServerLoginView : UserControl
    {
        /// <summary>
        /// The view model provides the behavior through Caliburn.Micro bindings keyed on the x:Name
        /// values; only the password, which a PasswordBox does not bind, is handed over here.
        /// </summary>
        public DBServerLoginView()
        {
            InitializeComponent();
        }

        /// <summary>A PasswordBox does not bind its password: it is handed to the view model as typed.</summary>
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is DBServerLoginViewModel viewModel)
                viewModel.Password = ((PasswordBox)sender).Password;
        }
    }
}
