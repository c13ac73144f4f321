/*
 * Code-behind for the column mapping child window; its constructor only loads the markup of the
 * matching XAML file.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for ColumnMappingDialogView.xaml
    /// </summary>
    public partial class ColumnMappingDialogView : ChildWindow
    {
        public ColumnMappingDialogView()
        {
            InitializeComponent();
        }
    }
}
