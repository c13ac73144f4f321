/*
 * Code-behind for the list and library analytics view; its only work is loading the XAML layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Reports
{
    /// <summary>
    /// Interaction logic for ListLibraryAnalyticsView.xaml
    /// </summary>
    public partial class ListLibraryAnalyticsView : UserControl
    {
        public ListLibraryAnalyticsView()
        {
            InitializeComponent();
        }
    }
}
