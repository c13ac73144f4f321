using System.Windows;
using System.Windows.Controls;


namespace Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder
{
    /// <summary>
    /// Interaction logic for ItemsView.xaml
    /// </summary>
    public partial class ItemsView : UserControl
    {
        #region - Constructor
        /// <summary>
        /// To initialize ItemsView
        /// </summary>
        public ItemsView()
        {
            // The tab control named Items binds to the conductor's Items, so each open designer
            // becomes a tab.
            InitializeComponent();
        }
        #endregion - Constructor
    }
}
