/*
 * WPF user control code-behind whose constructor only builds the layout from its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SharePointToTeams
{
    /// <summary>
    /// Interaction logic for SPToTeamsMigrationView.xaml
    /// </summary>
    public partial class SPToTeamsMigrationView : UserControl
    {
        public SPToTeamsMigrationView()
        {
            // Generated method that creates the markup's elements; code using named controls must
            // come after it.
            InitializeComponent();


        }
    }
}
