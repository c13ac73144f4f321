/*
 * Code-behind for the bulk metadata edit view; it only loads its XAML.
 */
using Caliburn.Micro;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class BulkEditMetadataView : UserControl
    {
        public BulkEditMetadataView()
        {
            InitializeComponent();
        }
    }
}
