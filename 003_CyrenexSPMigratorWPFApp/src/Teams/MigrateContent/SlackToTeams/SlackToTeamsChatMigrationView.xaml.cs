/*
 * WPF code-behind for a user control whose layout is defined in its XAML.
 */
using System.Windows.Controls;
using ToastNotifications.Messages;
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    /// <summary>
    /// Interaction logic for SlackToTeamsChatMigrationView.xaml
    /// </summary>
    public partial class SlackToTeamsChatMigrationView : UserControl
    {
        public SlackToTeamsChatMigrationView()
        {
            // Builds the XAML-defined content, and named controls stay null until it runs.
            InitializeComponent();
        }
    }
}
