/*
 * Code-behind for a MahApps child window; its only work is loading the XAML-defined layout through
 * InitializeComponent when constructed.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.AuditingFeaturesDialog
{
    /// <summary>
    /// Interaction logic for AuditingFeaturesDialogView.xaml
    /// </summary>
    public partial class AuditingFeaturesDialogView : ChildWindow
    {
        public AuditingFeaturesDialogView()
        {
            InitializeComponent();
        }
    }
}
