using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Interaction logic for PowerShellScriptGenerationDialogView.xaml: the generated script, Export saves it to a file, Close closes.
    /// </summary>
    public partial class PowerShellScriptGenerationDialogView : ChildWindow
    {
        public PowerShellScriptGenerationDialogView()
        {
            InitializeComponent();
        }
    }
}
