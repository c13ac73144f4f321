/*
 * Code-behind for the grant permission user control; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.CommonViews
{
    /// <summary>
    /// Interaction logic for GrantPermissionView.xaml
    /// </summary>
    public partial class GrantPermissionView : UserControl
    {
        public GrantPermissionView()
        {
            InitializeComponent();
        }
    }
}
