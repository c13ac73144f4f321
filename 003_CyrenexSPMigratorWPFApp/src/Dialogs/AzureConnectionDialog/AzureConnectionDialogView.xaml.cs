/*
 * Code-behind for the Azure storage child window; its one constructor only loads the markup of the
 * matching XAML file.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AzureConnectionDialog
{
    /// <summary>
    /// Interaction logic for AzureConnectionDialogView.xaml
    /// </summary>
    public partial class AzureConnectionDialogView : ChildWindow
    {
        public AzureConnectionDialogView()
        {
            InitializeComponent();
        }
    }
}
