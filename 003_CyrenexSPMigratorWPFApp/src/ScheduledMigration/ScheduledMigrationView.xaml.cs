/*
 * Code-behind for the scheduled migration user control; construction only loads the XAML-defined
 * layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Interaction logic for ScheduledMigrationView.xaml
    /// </summary>
    public partial class ScheduledMigrationView : UserControl
    {
        public ScheduledMigrationView()
        {
            InitializeComponent();
        }
    }
}
