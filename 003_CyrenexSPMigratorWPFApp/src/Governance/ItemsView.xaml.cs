using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    /// <summary>
    /// Interaction logic for ItemsView.xaml
    /// </summary>
    public partial class ItemsView : UserControl
    {
        /// <summary>
        /// Named elements, including Items, stay null until InitializeComponent loads the XAML.
        /// </summary>
        public ItemsView()
        {
            InitializeComponent();
        }
    }
}
