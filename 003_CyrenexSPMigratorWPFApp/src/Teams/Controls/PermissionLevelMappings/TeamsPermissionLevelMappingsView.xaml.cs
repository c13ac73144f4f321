using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.PermissionLevelMappings
{
    /// <summary>
    /// A mapping section of the Teams mappings step; Caliburn.Micro pairs it with its view model by name.
    /// </summary>
    public partial class TeamsPermissionLevelMappingsView : UserControl
    {
        public TeamsPermissionLevelMappingsView()
        {
            InitializeComponent();
        }
    }
}
