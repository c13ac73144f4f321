/*
 * Code-behind that only builds the control defined in XAML; loading, search and picking live in
 * the view model of the same name.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls
{
    /// <summary>
    /// Interaction logic for SlackConversationExplorerView.xaml
    /// </summary>
    public partial class SlackConversationExplorerView : UserControl
    {
        public SlackConversationExplorerView()
        {
            InitializeComponent();
        }
    }
}
