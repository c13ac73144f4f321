/*
 * Code-behind of the workflow explorer's view: it only loads the markup and adds no behaviour of
 * its own.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Controls.WorkflowExplorer
{
    /// <summary>
    /// Interaction logic for WorkflowExplorerView.xaml
    /// </summary>
    public partial class WorkflowExplorerView : UserControl
    {
        public WorkflowExplorerView()
        {
            InitializeComponent();
        }
    }
}
