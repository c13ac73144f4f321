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
        /// The view model provides all behavior through Caliburn.Micro bindings keyed on the x:Name
        /// values.
        /// </summary>
        public DBServerLoginView()
        {
        }
    }
}
