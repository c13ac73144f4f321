using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TreeViewResourceExplorer
{
    /// <summary>
    /// The channels of a team; Caliburn binds the list named Resources (and its selection to SelectedResource).
    /// </summary>
    public partial class TreeViewResourceExplorerView : UserControl
    {
        public TreeViewResourceExplorerView()
        {
            InitializeComponent();
        }
    }
}
