namespace Cyrenex.SPMigrator.WPF.App.Dialogs.BulkEditTemplatesDialog
{
    using MahApps.Metro.SimpleChildWindow;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for BulkEditTemplatesDialogView.xaml
    /// </summary>
    public partial class BulkEditTemplatesDialogView : ChildWindow
    {
    }
}
