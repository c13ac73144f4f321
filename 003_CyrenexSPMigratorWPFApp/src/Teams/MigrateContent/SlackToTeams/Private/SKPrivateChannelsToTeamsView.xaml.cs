/*
 * Code-behind for a WPF user control that does no more than load its XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams.Private
{
    /// <summary>
    /// Interaction logic for SKPrivateChannelsToTeamsView.xaml
    /// </summary>
    public partial class SKPrivateChannelsToTeamsView : UserControl
    {
        public SKPrivateChannelsToTeamsView()
        {
            InitializeComponent();
        }
    }
}
