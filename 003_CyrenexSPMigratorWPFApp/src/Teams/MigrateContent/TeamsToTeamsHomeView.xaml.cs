using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent
{
    /// <summary>
    /// Interaction logic for TeamsToTeamsHomeView.xaml
    /// </summary>
    public partial class TeamsToTeamsHomeView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML, which here holds only an empty grid.
        /// </summary>
        public TeamsToTeamsHomeView()
        {
            InitializeComponent();
        }
    }
}
