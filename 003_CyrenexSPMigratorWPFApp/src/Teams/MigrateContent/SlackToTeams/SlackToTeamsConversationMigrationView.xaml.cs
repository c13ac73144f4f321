/*
 * WPF user control code-behind whose only logic is a constructor that builds its XAML-defined
 * layout.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    /// <summary>
    /// Interaction logic for SlackToTeamsConversationMigrationView.xaml
    /// </summary>
    public partial class SlackToTeamsConversationMigrationView : UserControl
    {
        public SlackToTeamsConversationMigrationView()
        {
            // Loads the markup-defined elements; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
