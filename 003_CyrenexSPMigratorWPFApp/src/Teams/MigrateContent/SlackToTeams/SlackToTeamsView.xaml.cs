/*
 * Code-behind for a WPF user control whose layout and behavior come only from its XAML markup.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    public partial class SlackToTeamsView : UserControl
    {
        public SlackToTeamsView()
        {
            InitializeComponent();
        }
    }
}
