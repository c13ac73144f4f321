/*
 * Code-behind of the site item copy options dialog, a MahApps child window whose
 * InitializeComponent builds its XAML-defined controls.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for SiteItemCopyOptionsDialogView.xaml
    /// </summary>
    public partial class SiteItemCopyOptionsDialogView : ChildWindow
    {
        public SiteItemCopyOptionsDialogView()
        {
            InitializeComponent();
        }
    }
}
