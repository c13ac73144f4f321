/*
 * Code-behind for a WPF user control in the scheduled migration area; it adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Interaction logic for ScheduleHistoryView.xaml
    /// </summary>
    public partial class ScheduleHistoryView : UserControl
    {
        public ScheduleHistoryView()
        {
        }
    }
}
