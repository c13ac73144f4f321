/*
 * WPF user control code-behind with no logic beyond building the elements defined in its XAML.
 */
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Interaction logic for ImportFromExcelView.xaml
    /// </summary>
    public partial class ImportFromExcelView : UserControl
    {
        public ImportFromExcelView()
        {
            InitializeComponent();
        }
    }
}
