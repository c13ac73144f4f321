/*
 * WPF user control code-behind whose constructor only loads the layout declared in its XAML.
 */
namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration.Settings
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SlackConversationSettingsView.xaml
    /// </summary>
    public partial class SlackConversationSettingsView : UserControl
    {
        public SlackConversationSettingsView()
        {
            // Skipping this leaves the control empty.
            this.InitializeComponent();
        }
    }
}
