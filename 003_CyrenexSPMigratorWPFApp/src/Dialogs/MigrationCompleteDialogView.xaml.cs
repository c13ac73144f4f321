/*
 * Code-behind of a plain WPF UserControl view; its constructor only loads the XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for MigrationCompleteDialogView.xaml
    /// </summary>
    public partial class MigrationCompleteDialogView : UserControl
    {
        public MigrationCompleteDialogView()
        {
            InitializeComponent();
        }
    }
}
