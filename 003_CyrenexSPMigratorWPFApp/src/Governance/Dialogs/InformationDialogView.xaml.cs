/*
 * Code-behind for the information dialog, a MahApps child window; its constructor only loads the
 * XAML markup.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    /// <summary>
    /// Interaction logic for InformationDialogView.xaml
    /// </summary>
    public partial class InformationDialogView : ChildWindow
    {
        public InformationDialogView()
        {
            InitializeComponent();
        }
    }
}
