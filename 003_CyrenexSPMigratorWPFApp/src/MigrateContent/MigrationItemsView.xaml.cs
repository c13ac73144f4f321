using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// The Migration menu's tab host: Caliburn.Micro binds the tab control named Items to
    /// MigrationItemsViewModel's tabs (the home first, then each task the user opens).
    /// </summary>
    public partial class MigrationItemsView : UserControl
    {
        public MigrationItemsView()
        {
            InitializeComponent();
        }
    }
}
