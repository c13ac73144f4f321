using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams
{
    /// <summary>
    /// Interaction logic for TeamsHomeView.xaml
    /// </summary>
    public partial class TeamsHomeView : UserControl
    {
        /// <summary>
        /// Caliburn.Micro binds each button by its x:Name to the view model method of the same
        /// name.
        /// </summary>
        public TeamsHomeView()
        {
            InitializeComponent();
        }
    }
}
