/*
 * A MahApps child window whose layout and bindings live entirely in its XAML markup.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for InventoryOptionsDialogView.xaml
    /// </summary>
    public partial class InventoryOptionsDialogView : ChildWindow
    {
        public InventoryOptionsDialogView()
        {
            // Loads the XAML, which creates the window's named controls.
            InitializeComponent();
        }
    }
}
