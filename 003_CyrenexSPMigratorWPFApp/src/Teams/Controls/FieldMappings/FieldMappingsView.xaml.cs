using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.FieldMappings
{
    /// <summary>
    /// A mapping section of the Teams mappings step; Caliburn.Micro pairs it with its view model by name.
    /// </summary>
    public partial class FieldMappingsView : UserControl
    {
        public FieldMappingsView()
        {
            InitializeComponent();
        }
    }
}
