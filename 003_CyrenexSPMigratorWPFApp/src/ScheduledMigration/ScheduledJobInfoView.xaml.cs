using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// One job of a plan (ScheduledJobInfoViewModel) inside the plan screen: its scheduled items,
    /// running and completed runs. The actions are the plan screen's (ScheduleMasterHomeViewModel).
    /// </summary>
    public partial class ScheduledJobInfoView : UserControl
    {
        public ScheduledJobInfoView()
        {
            InitializeComponent();
        }
    }
}
