namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    using MahApps.Metro.SimpleChildWindow;

    /// <summary>
    /// Interaction logic for BrowserDialogView.xaml
    /// </summary>
    public partial class BrowserDialogView : ChildWindow
    {
        /// <summary>
        /// Constructor takes no arguments and sets up no state of its own.
        /// </summary>
        public BrowserDialogView()
        {
        }
    }
}
