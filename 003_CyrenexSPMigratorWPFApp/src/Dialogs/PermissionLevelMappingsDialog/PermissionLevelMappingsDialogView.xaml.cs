/*
 * Code-behind of a WPF UserControl view with no logic of its own; its constructor just builds the
 * controls declared in XAML.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionLevelMappingsDialog
{
    /// <summary>
    /// Interaction logic for PermissionLevelMappingsDialogView.xaml
    /// </summary>
    public partial class PermissionLevelMappingsDialogView : UserControl
    {
        public PermissionLevelMappingsDialogView()
        {
            InitializeComponent();
        }
    }
}
