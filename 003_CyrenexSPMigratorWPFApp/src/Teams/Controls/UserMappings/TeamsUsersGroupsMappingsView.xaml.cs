/*
 * Code-behind for the user and group mappings control. Its constructor only calls
 * InitializeComponent to load the XAML, and it holds no state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.UserMappings
{
    /// <summary>
    /// Interaction logic for TeamsUsersGroupsMappingsView.xaml
    /// </summary>
    public partial class TeamsUsersGroupsMappingsView : UserControl
    {
        public TeamsUsersGroupsMappingsView()
        {
            this.InitializeComponent();
        }

    }
}
