/*
 * Code-behind for a MahApps SimpleChildWindow dialog; its constructor only calls
 * InitializeComponent to load the content declared in XAML.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// Interaction logic for QueryBuilderView.xaml
    /// </summary>
    public partial class QueryBuilderView : ChildWindow
    {
        public QueryBuilderView()
        {
            InitializeComponent();
        }
    }
}
