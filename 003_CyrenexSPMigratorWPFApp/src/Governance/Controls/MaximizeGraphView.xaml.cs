/*
 * Code-behind for a window that shows a graph at a larger size; it derives from the MahApps
 * ChildWindow, and its constructor does no work of its own.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    using Caliburn.Micro;
    using MahApps.Metro.SimpleChildWindow;
    using Cyrenex.SPMigrator.SKModels.Governance;
    using Cyrenex.SPMigrator.WPF.App.Controls;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MaximizeGraphView.xaml
    /// </summary>
	public partial class MaximizeGraphView : ChildWindow
	{
		public MaximizeGraphView()
		{
		}
	}
}
