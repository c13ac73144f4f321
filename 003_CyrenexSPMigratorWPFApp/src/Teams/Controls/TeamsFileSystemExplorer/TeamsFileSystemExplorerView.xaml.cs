/*
 * Code-behind for the Teams file-system explorer view; it only loads the XAML-defined layout when
 * the control is created.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsFileSystemExplorer
{
    /// <summary>
    /// Interaction logic for TeamsFileSystemExplorerView.xaml
    /// </summary>
    public partial class TeamsFileSystemExplorerView : UserControl
    {
        public TeamsFileSystemExplorerView()
        {
            InitializeComponent();
        }
    }
}
