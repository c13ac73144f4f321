/*
 * Code-behind for a WPF user control that only loads its XAML layout in the constructor.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    /// <summary>
    /// Interaction logic for SlackHomeView.xaml
    /// </summary>
    public partial class SlackHomeView : UserControl
    {
        public SlackHomeView()
        {
            InitializeComponent();
        }
    }
}
