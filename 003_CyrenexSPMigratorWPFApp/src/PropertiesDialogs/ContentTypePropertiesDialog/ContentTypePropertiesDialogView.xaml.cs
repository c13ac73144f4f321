/*
 * Code-behind for the content type properties child window; its constructor only loads the layout
 * defined in XAML.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.PropertiesDialogs.ContentTypePropertiesDialog
{
    public partial class ContentTypePropertiesDialogView : ChildWindow
    {
        public ContentTypePropertiesDialogView()
        {
            InitializeComponent();
        }
    }
}
