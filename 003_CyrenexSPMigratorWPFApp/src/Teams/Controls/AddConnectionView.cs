using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
	/// <summary>
	/// Interaction logic for AddConnectionView.xaml
	/// </summary>
	public partial class AddConnectionView : UserControl
	{
		public AddConnectionView()
		{
			// Loads the XAML-defined content of this control.
			this.InitializeComponent();
		}
	}
}
