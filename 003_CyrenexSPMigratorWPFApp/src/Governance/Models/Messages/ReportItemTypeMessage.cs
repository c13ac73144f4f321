/*
 * A message carrying a receiver view-model Guid, a chart core view model, graph information, a
 * delete flag and a report module. It holds data only, and no property raises change notification.
 */
using Cyrenex.SPMigrator.SKModels.Governance;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages
{
    public class ReportItemTypeMessage
    {
        /// <summary>
        /// The message receiver.
        /// </summary>
        public Guid ViewModelId
        {
            get; set;
        }


        public Controls.ChartCore.ChartCoreViewModel ChartCoreViewModel
        {
            get; set;
        }

        public GraphInformation GraphInformation
        {
            get;set;
        }

        public bool CanDelete
        {
            get;
            set;
        }

        public ReportModule ReportModule
        {
            get; set;
        }
    }
}
