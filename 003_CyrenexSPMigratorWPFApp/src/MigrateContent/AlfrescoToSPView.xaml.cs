/*
 * WPF user control code-behind whose only logic is loading its markup-defined layout when
 * constructed.
 */
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
	/// <summary>
	/// Interaction logic for AlfrescoToSPView.xaml
	/// </summary>
	public partial class AlfrescoToSPView : UserControl
	{
		public AlfrescoToSPView()
		{
			// Named elements from the markup stay null until this call loads them.
			InitializeComponent();
		}
	}
}
