using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for ConfirmDialogView.xaml: Yes continues (Ok), No cancels.
    /// </summary>
    public partial class ConfirmDialogView : ChildWindow
    {
        public ConfirmDialogView()
        {
            InitializeComponent();
        }
    }
}
