using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.Mappings
{
    /// <summary>
    /// Interaction logic for MappingsView.xaml
    /// </summary>
    public partial class MappingsView : UserControl
    {
        /// <summary>
        /// Caliburn.Micro binds each named ContentControl to the view-model property of the same
        /// name.
        /// </summary>
        public MappingsView()
        {
            InitializeComponent();
        }
    }
}
