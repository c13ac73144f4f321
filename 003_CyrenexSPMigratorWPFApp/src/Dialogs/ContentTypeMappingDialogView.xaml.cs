/*
 * A MahApps child window whose whole behaviour comes from its XAML markup.
 */
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for ContentTypeMappingDialogView.xaml
    /// </summary>
    public partial class ContentTypeMappingDialogView : ChildWindow
    {
        public ContentTypeMappingDialogView()
        {
            // Builds the controls declared in the XAML; they stay unset until this call runs.
            InitializeComponent();
        }
    }
}
