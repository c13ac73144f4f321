using System.Windows;
using System.Windows.Controls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
	/// <summary>
	/// Interaction logic for DataCollectionJobView.xaml
	/// </summary>
	public partial class DataCollectionJobView : UserControl
	{
		/// <summary>
		/// Controls bind by x:Name to same-named view model members through Caliburn.Micro.
		/// </summary>
		public DataCollectionJobView()
		{
		}
	}
}
