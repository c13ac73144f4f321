/*
 * Code-behind for the site item details child window; its constructor only loads the XAML-defined
 * layout.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.SiteItemDetailsDialog
{
    public partial class SiteItemDetailsDialogView : ChildWindow
    {
        public SiteItemDetailsDialogView()
        {
            InitializeComponent();
        }
    }
}
