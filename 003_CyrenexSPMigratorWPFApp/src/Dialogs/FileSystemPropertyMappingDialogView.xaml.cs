/*
 * A MahApps child window; the code-behind only loads the XAML that defines its content.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for FileSystemPropertyMappingDialogView.xaml
    /// </summary>
    public partial class FileSystemPropertyMappingDialogView : ChildWindow
    {
        public FileSystemPropertyMappingDialogView()
        {
            // Creates the controls the XAML declares, so nothing in the constructor may use them
            // before this line.
            InitializeComponent();
        }
    }
}
