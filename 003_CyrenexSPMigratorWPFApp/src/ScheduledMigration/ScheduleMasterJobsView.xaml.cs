/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Interaction logic for ScheduleMasterJobsView.xaml
    /// </summary>
    public partial class ScheduleMasterJobsView : UserControl
    {
        public ScheduleMasterJobsView()
        {
            InitializeComponent();
        }
    }
}
