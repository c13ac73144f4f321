/*
 * Code-behind for the channel settings WPF user control, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    /// <summary>
    /// Interaction logic for ChannelSettingsView.xaml
    /// </summary>
    public partial class ChannelSettingsView : UserControl
    {
        public ChannelSettingsView()
        {
            InitializeComponent();
        }
    }
}
