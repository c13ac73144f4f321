using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Scheduled
{
    /// <summary>
    /// Interaction logic for JobsView.xaml
    /// </summary>
    public partial class JobsView : UserControl
    {
        public JobsView()
        {
            InitializeComponent();
        }
    }
}
