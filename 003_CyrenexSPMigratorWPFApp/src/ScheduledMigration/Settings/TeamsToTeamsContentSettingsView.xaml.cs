/*
 * Code-behind that only loads the XAML markup for the Teams-to-Teams content settings view.
 */
namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    /// <summary>
    /// Interaction logic for TeamsToTeamsContentSettingsView.xaml
    /// </summary>
    public partial class TeamsToTeamsContentSettingsView
    {
        public TeamsToTeamsContentSettingsView()
        {
            InitializeComponent();
        }
    }
}
