using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.AlfrescoConnectionDialog
{
	/// <summary>
	/// Interaction logic for AlfrescoConnectionDialogView.xaml
	/// </summary>
	public partial class AlfrescoConnectionDialogView : UserControl
	{
		/// <summary>
		/// Builds the controls declared in XAML before any code uses them.
		/// </summary>
		public AlfrescoConnectionDialogView()
		{
			InitializeComponent();
		}
	}
}
