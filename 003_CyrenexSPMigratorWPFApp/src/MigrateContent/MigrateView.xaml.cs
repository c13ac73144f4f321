/*
 * Code-behind for a WPF user control.
 */
using System.Windows;
using System.Windows.Controls;


namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Interaction logic for MigrateView.xaml
    /// </summary>
    public partial class MigrateView : UserControl
    {
        public MigrateView()
        {
            // Loads the XAML layout; any code added later must run after this call.
            InitializeComponent();
        }
    }
}
