using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.ChartCore;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// A widget shown maximized in a child window: a built-in widget (ChartControlsBaseScreen) or a
    /// saved chart (ChartCoreViewModel), read-only while shown; the hosting screen makes it
    /// editable again once the window closes.
    /// </summary>
    public class MaximizeGraphViewModel : DialogBase
    {
        public MaximizeGraphViewModel(ChartControlsBaseScreen chartControlsBaseScreen, ChartCoreViewModel chartCoreViewModel)
        {
            ChartControlsBaseScreen = chartControlsBaseScreen;
            ChartCoreViewModel = chartCoreViewModel;
            if (chartControlsBaseScreen != null) chartControlsBaseScreen.IsReadOnlyView = true;
            if (chartCoreViewModel != null) chartCoreViewModel.IsReadOnlyView = true;
        }

        public ChartControlsBaseScreen ChartControlsBaseScreen { get; set; }
        public ChartCoreViewModel ChartCoreViewModel { get; set; }

        /// <summary>The widget the window shows.</summary>
        public object Widget => (object)ChartControlsBaseScreen ?? ChartCoreViewModel;
    }
}
