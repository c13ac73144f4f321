/*
 * A data-only message carrying what is needed to open a full view of one chart or grid: report
 * module, graph context, report item type, chart control type, grid control, filter values and
 * naming text. Two Guids tell the child view model apart from the root view model. All members are
 * auto-properties without change notification.
 */
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages
{
    public class ViewAllMessage
    {
        public ReportModule ReportModule
        {
            get; set;
        }
        /// <summary>
        /// Although named GraphInformation, this property's type is GraphContext, unlike the
        /// GraphInformation type used in ReportItemTypeMessage.
        /// </summary>
        public GraphContext GraphInformation
        {
            get; set;
        }
        public ReportItemType ReportItemType
        {
            get; set;
        }

        /// <summary>
        /// the chart type of selected chart(display in chart control)
        /// </summary>
        public ChartControlType ChartControlType
        {
            get; set;
        }

        public Controls.GridControls.GridControlBase GridControlBase
        {
            get; set;
        }

        /// <summary>
        /// Name of Child ViewModel
        /// </summary>
        public Guid ChildViewModelId
        {
            get;
            set;
        }

        /// <summary>
        /// Hold reference of main viewModel (root viewModel)
        /// </summary>
        public Guid ViewModel
        {
            // This holds a Guid identifying the root view model, not an object reference to it.
            get;
            set;
        }

        #region Change to audit filter object
        public List<SMResource> SelectedResources
        {
            get;
            set;
        }
        /// <summary>
        /// FromDate and ToDate are nullable, so either may be unset independently of
        /// SelectedDateFilter.
        /// </summary>
        public DateTime? FromDate
        {
            get;
            set;
        }
        public DateTime? ToDate
        {
            get;
            set;
        }
        public DateFilter SelectedDateFilter
        {
            get;
            set;
        }
        #endregion
        /// <summary>
        /// Defaults to false when the sender does not set it.
        /// </summary>
        public bool CanExportData
        {
            get;
            set;
        }

        public string FilterText
        {
            get;
            set;
        }

        public string ActivityName
        {
            get;
            set;
        }

        public string CustomChartName
        {
            get;
            set;
        }
    }
}
