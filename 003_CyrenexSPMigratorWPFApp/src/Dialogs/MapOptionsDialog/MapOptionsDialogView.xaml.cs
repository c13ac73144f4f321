/*
 * Code-behind of a MahApps SimpleChildWindow view; its constructor only loads the XAML through
 * InitializeComponent.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for MapOptionsDialogView.xaml
    /// </summary>
    public partial class MapOptionsDialogView : ChildWindow
    {
        public MapOptionsDialogView()
        {
            InitializeComponent();
        }
    }
}
