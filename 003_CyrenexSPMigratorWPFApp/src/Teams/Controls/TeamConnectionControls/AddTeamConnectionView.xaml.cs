/*
 * Code-behind for the connection form's WPF user control; its constructor only loads the controls
 * declared in the XAML.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls
{
    /// <summary>
    /// Interaction logic for AddTeamConnectionView.xaml
    /// </summary>
    public partial class AddTeamConnectionView : UserControl
    {
        public AddTeamConnectionView()
        {
            InitializeComponent();
        }
    }
}
