/*
 * Code-behind for the inheritance-check child window; its constructor calls InitializeComponent to
 * load the layout defined in XAML and adds no other behaviour.
 */
using System.Windows.Controls;
using MahApps.Metro.SimpleChildWindow;


namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.InheritanceCheckDialog
{
    /// <summary>
    /// Interaction logic for InheritanceCheckDialogView.xaml
    /// </summary>
    public partial class InheritanceCheckDialogView : ChildWindow
    {
        public InheritanceCheckDialogView()
        {
            InitializeComponent();
        }
    }
}
