/*
 * Code-behind for the Slack connections list view; its constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConnectionControls
{
    /// <summary>
    /// Interaction logic for SlackConnectionsControlView.xaml
    /// </summary>
    public partial class SlackConnectionsControlView : UserControl
    {
        public SlackConnectionsControlView()
        {
            InitializeComponent();
        }
    }
}
