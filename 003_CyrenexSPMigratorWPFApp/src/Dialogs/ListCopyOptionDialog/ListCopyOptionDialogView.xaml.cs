/*
 * A MahApps child window; all of its behaviour is declared in its XAML markup.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for ListCopyOptionDialogView.xaml
    /// </summary>
    public partial class ListCopyOptionDialogView : ChildWindow
    {
        public ListCopyOptionDialogView()
        {
            // Loads the XAML; the named controls are unset before this call.
            InitializeComponent();
        }
    }
}
