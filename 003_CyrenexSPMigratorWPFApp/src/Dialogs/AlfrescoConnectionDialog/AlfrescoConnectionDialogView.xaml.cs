using System.Windows;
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

		/// <summary>A PasswordBox does not bind its password: it is handed to the view model as typed.</summary>
		private void Password_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if (DataContext is AlfrescoConnectionDialogViewModel viewModel)
				viewModel.Password = ((PasswordBox)sender).Password;
		}
	}
}
