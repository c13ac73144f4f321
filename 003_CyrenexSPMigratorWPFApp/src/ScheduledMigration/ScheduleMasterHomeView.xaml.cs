/*
 * Code-behind for the scheduled-migration master home view; its constructor only loads the XAML
 * markup.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Interaction logic for ScheduleMasterHomeView.xaml
    /// </summary>
    public partial class ScheduleMasterHomeView : UserControl
    {
        public ScheduleMasterHomeView()
        {
            InitializeComponent();
        }
    }
}
