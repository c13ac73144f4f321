/*
 * Code-behind for the cancellation template dialog, a ChildWindow subclass with an empty
 * constructor and no members.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    /// <summary>
    /// Interaction logic for CancellationTemplateDailogView.xaml
    /// </summary>
    public partial class CancellationTemplateDailogView : ChildWindow
    {
        public CancellationTemplateDailogView()
        {
        }
    }
}
