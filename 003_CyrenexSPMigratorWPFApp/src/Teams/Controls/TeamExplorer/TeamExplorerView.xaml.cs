/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML-defined
 * layout.
 */
namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamExplorer
{
    using System.Windows;
    using System.Windows.Controls;


    public partial class TeamExplorerView : UserControl
    {
        public TeamExplorerView()
        {
            this.InitializeComponent();
        }
    }
}
