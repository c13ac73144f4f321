/*
 * A MahApps child window with no code of its own beyond loading its XAML.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for ExceptionDetailsDialogView.xaml
    /// </summary>
    public partial class ExceptionDetailsDialogView : ChildWindow
    {
        public ExceptionDetailsDialogView()
        {
            // The controls named in the XAML exist only after this call returns.
            InitializeComponent();
        }
    }
}
