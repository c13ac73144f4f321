using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for BrowserLoginDialogView.xaml: the embedded browser of the browser
    /// sign-in, hosted where an add-connection view shows its BrowserLoginDialogViewModel.
    /// </summary>
    public partial class BrowserLoginDialogView : UserControl
    {
        public BrowserLoginDialogView()
        {
            InitializeComponent();
        }
    }
}
