/*
 * Code-behind for the Slack-to-Teams scheduled-migration settings control; the constructor only
 * loads its XAML-defined interface through InitializeComponent.
 */
using System.Windows.Controls;


namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    /// <summary>
    /// Interaction logic for SlackToTeamsSettingsView.xaml
    /// </summary>
    public partial class SlackToTeamsSettingsView : UserControl
    {
        public SlackToTeamsSettingsView()
        {
            InitializeComponent();
        }
    }
}
