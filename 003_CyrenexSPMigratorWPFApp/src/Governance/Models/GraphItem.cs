/*
 * Holds one chart entry for data binding: the screen that shows it, its report item type, its
 * chart control type, an ID and a first-item flag. Every property except ID raises a change
 * notification through PropertyChangedBase when set, so bound views refresh.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.ChartCore;
using Cyrenex.SPMigrator.SKModels.Governance;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models
{
    public class GraphItem : PropertyChangedBase
    {
        public Screen Screen
        {
            get
            {
                return screen;
            }
            set
            {
                // The field is stored before the notification, so handlers reading Screen see the
                // new value; the notification fires on every set, even when the value is
                // unchanged.
                screen = value;
                NotifyOfPropertyChange(() => Screen);
            }
        }
        private Screen screen;

        public ReportItemType ReportItemType
        {
            get
            {
                return reportItemType;
            }
            set
            {
                reportItemType = value;
                NotifyOfPropertyChange(() => ReportItemType);
            }
        }
        private ReportItemType reportItemType;

        public ChartControlType ChartControlType
        {
            get
            {
                return chartControlType;
            }
            set
            {
                chartControlType = value;
                NotifyOfPropertyChange(() => ChartControlType);
            }
        }
        private ChartControlType chartControlType;

        /// <summary>
        /// ID is a plain auto-property that raises no notification, so a view bound to it won't
        /// update if it is changed after binding.
        /// </summary>
        public Guid ID
        {
            get;
            set;
        }

        public bool IsFirstItem
        {
            get
            {
                return isFirstItem;
            }
            set
            {
                // The same store-then-notify order as the other setters applies here, and the
                // notification fires even when the flag is set to its current value.
                isFirstItem = value;
                NotifyOfPropertyChange(() => IsFirstItem);
            }
        }
        private bool isFirstItem;
    }
}
