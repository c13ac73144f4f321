/*
 * Code-behind for the metadata Excel import view; its constructor only loads the view's XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
	/// <summary>
	/// Interaction logic for ImportFromMetadataExcelView.xaml
	/// </summary>
	public partial class ImportFromMetadataExcelView : UserControl
	{
		public ImportFromMetadataExcelView()
		{
			this.InitializeComponent();
		}
	}
}
