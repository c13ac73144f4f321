/*
 * Code-behind for the Slack channel configuration view; its constructor only loads the
 * XAML-defined content through InitializeComponent.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConfigExplorer
{
    /// <summary>
    /// Interaction logic for SlackChannelConfigurationView.xaml
    /// </summary>
    public partial class SlackChannelConfigurationView : UserControl
    {
        public SlackChannelConfigurationView()
        {
            InitializeComponent();
        }
    }
}
