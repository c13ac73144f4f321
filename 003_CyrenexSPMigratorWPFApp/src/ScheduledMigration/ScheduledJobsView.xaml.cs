using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Interaction logic for ScheduledJobsView.xaml
    /// </summary>
    public partial class ScheduledJobsView
    {
        public ScheduledJobsView()
        {
        }
    }
}
