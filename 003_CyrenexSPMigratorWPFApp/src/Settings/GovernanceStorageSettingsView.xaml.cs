/*
 * A WPF user control with no logic of its own; the constructor only builds its XAML layout.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Settings
{
    /// <summary>
    /// Interaction logic for GovernanceStorageSettingsView.xaml
    /// </summary>
    public partial class GovernanceStorageSettingsView : UserControl
    {
        public GovernanceStorageSettingsView()
        {
            // Without this call none of the elements declared in the XAML are created.
            InitializeComponent();
        }
    }
}
