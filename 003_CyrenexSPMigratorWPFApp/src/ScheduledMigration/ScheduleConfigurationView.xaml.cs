using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Interaction logic for ScheduleConfigurationView.xaml
    /// </summary>
    public partial class ScheduleConfigurationView : UserControl
    {
        public ScheduleConfigurationView()
        {
        }
    }
}
