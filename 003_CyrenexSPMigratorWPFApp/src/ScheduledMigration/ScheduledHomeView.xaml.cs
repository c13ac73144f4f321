using System.Windows;
using System.Windows.Media.Animation;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Interaction logic for ScheduledHomeView.xaml
    /// </summary>
    public partial class ScheduledHomeView
    {
        public ScheduledHomeView()
        {
        }
    }
}
