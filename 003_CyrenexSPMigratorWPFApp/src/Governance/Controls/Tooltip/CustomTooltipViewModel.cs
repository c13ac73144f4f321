/*
 * Holds the data and selection mode that a chart tooltip displays, under the IChartTooltip
 * contract from the chart control library. Each setter stores the value and raises a change
 * notification so that a bound tooltip view updates.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls.Tooltip
{
    using Caliburn.Micro;
    using NormeZo.ChartControls;
    using NormeZo.ChartControls.Contracts;
    using NormeZo.ChartControls.Helpers;

    public class CustomTooltipViewModel : PropertyChangedBase, IChartTooltip
    {
        private TooltipData data;
        /// <summary>
        /// Nullable, so the tooltip can have no selection mode set.
        /// </summary>
        private TooltipSelectionMode? selectionMode;

        public TooltipData Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
                NotifyOfPropertyChange(() => Data);
            }
        }

        public TooltipSelectionMode? SelectionMode
        {
            get
            {
                return selectionMode;
            }
            set
            {
                selectionMode = value;
                NotifyOfPropertyChange(() => SelectionMode);
            }
        }
    }
}
