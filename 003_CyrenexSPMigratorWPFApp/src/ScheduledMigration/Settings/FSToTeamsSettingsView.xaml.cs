/*
 * Code-behind for the scheduled file-system-to-Teams settings view. Its constructor only loads the
 * XAML markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    /// <summary>
    /// Interaction logic for FSToTeamsSettingsView.xaml
    /// </summary>
    public partial class FSToTeamsSettingsView : UserControl
    {
        public FSToTeamsSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
