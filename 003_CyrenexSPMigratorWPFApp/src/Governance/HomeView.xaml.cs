using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Caliburn.Micro binds controls by x:Name, so renaming one in the XAML breaks its view
        /// model binding.
        /// </summary>
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
