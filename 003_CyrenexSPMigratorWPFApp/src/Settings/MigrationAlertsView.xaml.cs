using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Settings
{
    /// <summary>
    /// The alert rules of the Settings entry; they are read again each time the screen is shown.
    /// </summary>
    public partial class MigrationAlertsView : UserControl
    {
        public MigrationAlertsView()
        {
            InitializeComponent();
            Loaded += (s, e) => (DataContext as MigrationAlertsViewModel)?.GetMigrationAlerts();
        }
    }
}
