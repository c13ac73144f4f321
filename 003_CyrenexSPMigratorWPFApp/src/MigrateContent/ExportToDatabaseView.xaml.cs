using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
	/// <summary>
	/// Interaction logic for ExportToDatabaseView.xaml
	/// </summary>
	public partial class ExportToDatabaseView : UserControl
	{
		/// <summary>
		/// Only loads the XAML; Caliburn.Micro binds the named controls.
		/// </summary>
		public ExportToDatabaseView()
		{
			this.InitializeComponent();
		}
	}
}
