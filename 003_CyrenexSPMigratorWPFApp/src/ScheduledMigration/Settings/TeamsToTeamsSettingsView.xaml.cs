/*
 * Code-behind for the Teams-to-Teams schedule settings view, which only loads its XAML layout.
 */
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    public partial class TeamsToTeamsSettingsView : UserControl
    {
        public TeamsToTeamsSettingsView()
        {
            InitializeComponent();           
        }
    }
}
