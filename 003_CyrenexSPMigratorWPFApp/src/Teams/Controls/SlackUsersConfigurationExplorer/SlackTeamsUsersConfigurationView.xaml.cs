/*
 * Code-behind for the Slack users configuration view. Its constructor does nothing beyond loading
 * the XAML layout through InitializeComponent.
 */
namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackUsersConfigurationExplorer
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SlackTeamsUsersConfigurationView.xaml
    /// </summary>
    public partial class SlackTeamsUsersConfigurationView : UserControl
    {
        public SlackTeamsUsersConfigurationView()
        {
            this.InitializeComponent();
        }
    }
}
