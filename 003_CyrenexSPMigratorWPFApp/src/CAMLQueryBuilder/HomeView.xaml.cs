using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    public partial class HomeView : UserControl
    {
        #region + Constructor
        /// <summary>
        /// To initialize HomeView  
        /// </summary>
        public HomeView()
        {
            // Caliburn binds the named elements in the view to the members of the same names.
            InitializeComponent();
        }
        #endregion + Constructor
    }
}
