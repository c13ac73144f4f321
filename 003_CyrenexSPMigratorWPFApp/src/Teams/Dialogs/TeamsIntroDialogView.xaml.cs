/*
 * Code-behind for the Teams intro dialog, a MahApps child window; the constructor only loads the
 * XAML content and holds no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.SimpleChildWindow;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Dialogs
{
	/// <summary>
	/// Interaction logic for TeamsIntroDialogView.xaml
	/// </summary>
	public partial class TeamsIntroDialogView : MahApps.Metro.SimpleChildWindow.ChildWindow
	{
		public TeamsIntroDialogView()
		{
			InitializeComponent();
		}
	}
}
