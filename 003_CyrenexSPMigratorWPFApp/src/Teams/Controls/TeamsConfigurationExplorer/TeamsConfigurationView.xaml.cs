/*
 * Code-behind for the Teams configuration user control; its constructor only calls
 * InitializeComponent to load the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer
{
    /// <summary>
    /// Interaction logic for TeamsConfigurationView.xaml
    /// </summary>
    public partial class TeamsConfigurationView : System.Windows.Controls.UserControl
    {
        public TeamsConfigurationView()
        {
            InitializeComponent();
        }
    }
}
