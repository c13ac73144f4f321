/*
 * WPF code-behind for a user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsResourceDrilldownExplorer
{
    /// <summary>
    /// Interaction logic for TeamItemsExplorerView.xaml
    /// </summary>
    public partial class TeamItemsExplorerView : UserControl
    {
        public TeamItemsExplorerView()
        {
            // Without this call the markup's elements are never created.
            InitializeComponent();
        }
    }
}
