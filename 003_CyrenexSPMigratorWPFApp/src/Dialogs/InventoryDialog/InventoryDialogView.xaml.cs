/*
 * Code-behind for the inventory dialog, a WPF UserControl whose constructor only loads its
 * XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;


namespace Cyrenex.SPMigrator.WPF.App.Dialogs.InventoryDialog
{
    /// <summary>
    /// Interaction logic for InventoryDialogView.xaml
    /// </summary>
    public partial class InventoryDialogView : UserControl
    {
        public InventoryDialogView()
        {
            InitializeComponent();

        }


    }
}
