using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Interaction logic for CompletedJobsView.xaml
    /// </summary>
    public partial class CompletedJobsView
    {
        public CompletedJobsView()
        {
        }
    }
}
