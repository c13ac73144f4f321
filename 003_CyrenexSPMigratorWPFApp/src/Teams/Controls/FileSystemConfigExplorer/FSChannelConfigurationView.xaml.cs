/*
 * Code-behind for the file system channel configuration view; its constructor only loads the XAML
 * markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.FileSystemConfigExplorer
{
    /// <summary>
    /// Interaction logic for FSChannelConfigurationView.xaml
    /// </summary>
    public partial class FSChannelConfigurationView : UserControl
    {
        public FSChannelConfigurationView()
        {
            InitializeComponent();
        }
    }
}
