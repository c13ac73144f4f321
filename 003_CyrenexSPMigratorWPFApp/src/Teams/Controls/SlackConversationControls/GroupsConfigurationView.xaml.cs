/*
 * WPF user control code-behind with no logic beyond loading its XAML layout when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls
{
    /// <summary>
    /// Interaction logic for GroupsConfigurationView.xaml
    /// </summary>
    public partial class GroupsConfigurationView : UserControl
    {
        public GroupsConfigurationView()
        {
            // Loads the XAML layout; skipping it leaves the control empty.
            InitializeComponent();
        }
    }
}
