/*
 * Code-behind of the property template dialog, a MahApps child window whose InitializeComponent
 * builds its XAML-defined controls.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for PropertyTemplateDialogView.xaml
    /// </summary>
    public partial class PropertyTemplateDialogView : ChildWindow
    {
        public PropertyTemplateDialogView()
        {
            InitializeComponent();
        }
    }
}
