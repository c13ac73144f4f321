/*
 * Code-behind for the child-window dialog that shows a Security Manager action failure.
 */
using Caliburn.Micro;
using MahApps.Metro.SimpleChildWindow;
using System.Windows.Forms;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ActionFailureDialog
{
    /// <summary>
    /// Interaction logic for ActionFailureSMDialogView.xaml
    /// </summary>
    public partial class ActionFailureSMDialogView : ChildWindow
    {
        public ActionFailureSMDialogView()
        {
            // Loads the XAML-defined layout of the window.
            InitializeComponent();
        }
    }
}
