/*
 * Code-behind for the export options child window; its constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.ExportOPtionsDialog
{
    public partial class ExportOptionsDialogView : MahApps.Metro.SimpleChildWindow.ChildWindow
    {
        public ExportOptionsDialogView()
        {
            InitializeComponent();
        }
    }
}
