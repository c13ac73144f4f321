/*
 * Code-behind for a WPF user control whose only logic is building its XAML-declared content when
 * constructed.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConfigExplorer
{
    /// <summary>
    /// Interaction logic for SlackTeamsConfigurationView.xaml
    /// </summary>
    public partial class SlackTeamsConfigurationView : UserControl
    {
        public SlackTeamsConfigurationView()
        {
            // Loads the matching XAML markup; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
