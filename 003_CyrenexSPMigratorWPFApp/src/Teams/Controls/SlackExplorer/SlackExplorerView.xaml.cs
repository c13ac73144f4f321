/*
 * Code-behind for a WPF user control; its constructor only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackExplorer
{
    /// <summary>
    /// Interaction logic for SlackExplorerView.xaml
    /// </summary>
    public partial class SlackExplorerView : UserControl
    {
        public SlackExplorerView()
        {
            // Builds the XAML-defined element tree; named child elements are not set until this
            // runs.
            InitializeComponent();
        }
    }
}
