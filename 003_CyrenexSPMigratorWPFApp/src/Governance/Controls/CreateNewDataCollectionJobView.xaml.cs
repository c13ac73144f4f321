/*
 * Code-behind for a WPF user control, probably the form for creating a data collection job; its
 * constructor does no work of its own.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    using Caliburn.Micro;
    using Cyrenex.SPMigrator.WPF.App.Controls;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CreateNewDataCollectionJobView.xaml
    /// </summary>
	public partial class CreateNewDataCollectionJobView : UserControl
	{
		#region Constructor
		public CreateNewDataCollectionJobView()
		{
        }
        #endregion
	}
}
