namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ActivitySearchView.xaml
    /// </summary>
    public partial class ActivitySearchView : UserControl
    {
        /// <summary>
        /// Loads the XAML, so the named elements exist only after this call returns.
        /// </summary>
        public ActivitySearchView() => this.InitializeComponent();
    }
}
