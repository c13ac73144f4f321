using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent
{
    /// <summary>
    /// The Teams to Teams content wizard (TeamsToTeamsContentViewModel): each ContentControl shows
    /// the step of the same name; the Delete key on an explorer deletes its picked rows.
    /// </summary>
    public partial class TeamsToTeamsContentView : UserControl
    {
        public TeamsToTeamsContentView()
        {
            InitializeComponent();
        }
    }
}
