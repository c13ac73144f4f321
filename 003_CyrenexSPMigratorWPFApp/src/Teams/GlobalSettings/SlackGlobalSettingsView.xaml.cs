/*
 * Code-behind for the Slack global settings view; its constructor only calls InitializeComponent
 * to build the XAML-declared controls.
 */
using Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.GlobalSettings
{
    public partial class SlackGlobalSettingsView : UserControl
    {
        #region Constructor
        public SlackGlobalSettingsView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
