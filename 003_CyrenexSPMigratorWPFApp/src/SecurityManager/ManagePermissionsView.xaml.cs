using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>
    /// A site's lists and libraries (first tab) and its permissions (second tab, GroupsView).
    /// </summary>
    public partial class ManagePermissionsView : UserControl
    {
        public ManagePermissionsView()
        {
            InitializeComponent();
        }
    }
}
