using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for AddPropertyDialogView.xaml: Add returns the entered property name (Ok), Cancel closes.
    /// </summary>
    public partial class AddPropertyDialogView : ChildWindow
    {
        public AddPropertyDialogView()
        {
            InitializeComponent();
        }
    }
}
