namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackUserGroupSettings
{
    using System.Windows.Controls;

    /// <summary>
    /// The user group settings page.
    /// </summary>
    public partial class SlackUserGroupSettingsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SlackUserGroupSettingsView" /> class.
        /// </summary>
        public SlackUserGroupSettingsView()
        {
            // Builds the markup: a single empty Grid named MainGrid, with nothing else declared.
            this.InitializeComponent();
        }
    }
}
