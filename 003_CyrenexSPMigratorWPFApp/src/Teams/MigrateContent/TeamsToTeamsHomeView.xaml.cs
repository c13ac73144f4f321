using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent
{
    /// <summary>
    /// Interaction logic for TeamsToTeamsHomeView.xaml
    /// </summary>
    public partial class TeamsToTeamsHomeView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML: the two buttons that open the Teams to Teams wizards.
        /// </summary>
        public TeamsToTeamsHomeView()
        {
            InitializeComponent();
        }
    }
}
