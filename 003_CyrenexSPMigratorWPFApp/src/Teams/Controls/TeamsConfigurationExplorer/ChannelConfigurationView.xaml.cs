/*
 * Code-behind for the channel configuration view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer
{
    public partial class ChannelConfigurationView : UserControl
    {
        public ChannelConfigurationView()
        {
            InitializeComponent();
        }
    }
}
