/*
 * Report screen that adds nothing to its base screen except handling report-item-type messages
 * from the Caliburn.Micro event aggregator. The constructor passes every argument to the base
 * unchanged, though the report module and connection go in swapped order. The handler filters
 * messages, then hands the work to the shared base action.
 */
namespace Cyrenex.SPMigrator.WPF.App.Governance.Reports
{
    using System;
    using System.Collections.Generic;
    using Caliburn.Micro;
    using Cyrenex.SKGovernance.Services.Factory;
    using Cyrenex.SPMigrator.Helper;
    using Cyrenex.SPMigrator.Helper.Common;
    using Cyrenex.SPMigrator.SKModels;
    using Cyrenex.SPMigrator.SKModels.Governance;
    using Cyrenex.SPMigrator.SKModels.SecurityManager;
    using Cyrenex.SPMigrator.WPF.App.Governance.Controls;
    using Cyrenex.SPMigrator.WPF.App.Governance.Models;
    using Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages;
    using SKGovernanceModel = Cyrenex.SPMigrator.SKModels.Governance;

    public class DocumentAnalyticsViewModel : AnalyticsBaseScreen, IHandle<ReportItemTypeMessage>
    {
        public DocumentAnalyticsViewModel(
            Guid parentId,
            IGovernanceBaseFactory governanceBaseFactory,
            IEventAggregator eventAggregator,
            List<SMResource> sMResources,
            Connection connection,
            ReportModule reportModule) :
            base(parentId, governanceBaseFactory, eventAggregator, sMResources, reportModule, connection)
        {
        }

        /// <summary>
        /// async void lets the handler await the base action while still matching the void
        /// signature of IHandle.
        /// </summary>
        public async void Handle(ReportItemTypeMessage message)
        {
            // Acts only on messages whose chart configuration has the same Id as this screen's,
            // and does nothing while GraphItems is still null.
            if (message.ChartCoreViewModel.GovernanceConfig.Id == GovernanceConfig.Id && GraphItems != null)
            {
                await PerformReportItemMessageAction(message);
            }
        }
    }
}
