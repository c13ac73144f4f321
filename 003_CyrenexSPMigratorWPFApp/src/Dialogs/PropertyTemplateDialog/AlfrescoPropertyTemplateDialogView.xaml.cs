/*
 * Code-behind for a MahApps ChildWindow dialog whose constructor only loads its XAML-defined
 * layout through InitializeComponent.
 */
using MahApps.Metro.SimpleChildWindow;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.PropertyTemplateDialog
{
    /// <summary>
    /// Interaction logic for AlfrescoPropertyTemplateDialogView.xaml
    /// </summary>
    public partial class AlfrescoPropertyTemplateDialogView : ChildWindow
    {
        public AlfrescoPropertyTemplateDialogView()
        {
            InitializeComponent();
        }
    }
}
