/*
 * Code-behind for the item migration dialog, a MahApps.Metro ChildWindow whose constructor adds no
 * behavior of its own.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ItemMigrationDialog
{
    /// <summary>
    /// Interaction logic for ItemMigrationDialogView.xaml
    /// </summary>
    public partial class ItemMigrationDialogView : ChildWindow
    {
        public ItemMigrationDialogView()
        {
        }
    }
}
