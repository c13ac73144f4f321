/*
 * Code-behind for the Alfresco field mapping child window; its constructor only loads the markup
 * of the matching XAML file.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.ColumnMappingDialog
{
    /// <summary>
    /// Interaction logic for AlfrescoFieldMappingDialogView.xaml
    /// </summary>
    public partial class AlfrescoFieldMappingDialogView : ChildWindow
    {
        public AlfrescoFieldMappingDialogView()
        {
            InitializeComponent();
        }
    }
}
