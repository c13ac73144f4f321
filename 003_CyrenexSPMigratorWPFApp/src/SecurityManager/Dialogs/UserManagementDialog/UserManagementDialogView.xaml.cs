/*
 * Code-behind for the user management dialog, a MahApps ChildWindow whose constructor only loads
 * its XAML content.
 */
using DocumentFormat.OpenXml.Bibliography;
using MahApps.Metro.SimpleChildWindow;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.UserManagementDialog
{
	/// <summary>
	/// Interaction logic for UserManagementDialogView.xaml
	/// </summary>
	public partial class UserManagementDialogView : ChildWindow
	{
        public UserManagementDialogView()
		{
			this.InitializeComponent();
		}
	}
}
