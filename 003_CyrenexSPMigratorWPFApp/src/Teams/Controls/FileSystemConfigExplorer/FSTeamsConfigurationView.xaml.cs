/*
 * Code-behind for a WPF user control that only loads its XAML layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.FileSystemConfigExplorer
{
    /// <summary>
    /// Interaction logic for FSTeamsConfigurationView.xaml
    /// </summary>
    public partial class FSTeamsConfigurationView : UserControl
    {
        public FSTeamsConfigurationView()
        {
            InitializeComponent();
        }
    }
}
