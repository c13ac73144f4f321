/*
 * Code-behind for the site copy options dialog, a MahApps child window whose parameterless
 * constructor runs no code.
 */
using MahApps.Metro.SimpleChildWindow;
using Cyrenex.SKGovernance.Services;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.SiteCopyOptionsDialog
{
    /// <summary>
    /// Interaction logic for SiteCopyOptionsDialogView.xaml
    /// </summary>
    public partial class SiteCopyOptionsDialogView : ChildWindow
    {
        public SiteCopyOptionsDialogView()
        {
        }
    }
}
