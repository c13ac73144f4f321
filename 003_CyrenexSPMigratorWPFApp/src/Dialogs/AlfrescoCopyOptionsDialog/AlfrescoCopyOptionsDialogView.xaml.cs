/*
 * A MahApps child window whose code-behind only builds the copy-options layout from its XAML; all
 * behaviour sits in the view model.
 */
namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AlfrescoCopyOptionsDialog
{
    using MahApps.Metro.SimpleChildWindow;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AlfrescoCopyOptionsDialogView.xaml
    /// </summary>
    public partial class AlfrescoCopyOptionsDialogView : ChildWindow
    {
        public AlfrescoCopyOptionsDialogView()
        {
            InitializeComponent();
        }
    }
}
