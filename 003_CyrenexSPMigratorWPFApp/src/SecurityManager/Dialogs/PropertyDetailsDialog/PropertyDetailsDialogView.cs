/*
 * Code-behind for the property details popup, shown as a MahApps child window; its constructor
 * does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.PropertyDetailsDialog
{
    /// <summary>
    /// Interaction logic for PropertyDetailsDialogView
    /// </summary>
    public partial class PropertyDetailsDialogView : MahApps.Metro.SimpleChildWindow.ChildWindow
    {
        public PropertyDetailsDialogView()
        {
        }
    }
}
