/*
 * Code-behind for the Teams to Teams view, whose constructor only loads its XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent
{
    /// <summary>
    /// Interaction logic for TeamsToTeamsView.xaml
    /// </summary>
    public partial class TeamsToTeamsView : UserControl
    {
        public TeamsToTeamsView()
        {
            InitializeComponent();
        }
    }
}
