using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls.BoxExplorer
{
    /// <summary>
    /// Interaction logic for BoxExplorerView.xaml: the users list (admin accounts) and the items of
    /// the folder shown; double-click and selection go to the view model through cal:Message.Attach.
    /// </summary>
    public partial class BoxExplorerView : UserControl
    {
        public BoxExplorerView()
        {
            InitializeComponent();
        }
    }
}
