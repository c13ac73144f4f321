/*
 * Code-behind for a settings user control in the scheduled migration area; construction only
 * builds the XAML-defined layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    /// <summary>
    /// Interaction logic for FSContentToTeamsSettingsView.xaml
    /// </summary>
    public partial class FSContentToTeamsSettingsView : UserControl
    {
        public FSContentToTeamsSettingsView()
        {
            InitializeComponent();
        }
    }
}
