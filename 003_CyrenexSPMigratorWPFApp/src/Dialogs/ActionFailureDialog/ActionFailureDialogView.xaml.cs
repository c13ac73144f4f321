/*
 * Code-behind of the action-failure dialog's view: it loads the markup and adds no logic of its
 * own.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog
{
    /// <summary>
    /// Interaction logic for ActionFailureDialogView.xaml
    /// </summary>
    public partial class ActionFailureDialogView : UserControl
    {
        public ActionFailureDialogView()
        {
            InitializeComponent();
        }
    }
}
