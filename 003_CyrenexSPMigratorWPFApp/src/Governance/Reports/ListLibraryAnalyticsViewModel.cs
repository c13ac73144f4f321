/*
 * Shows list and library counts as cards. On a refresh message for its parent view model, it
 * fetches list, library and item totals, plus the number of lists with no activity, for the
 * selected resources. When a card is clicked, it publishes a view-all message. Both fetches run in
 * one async method that sets IsBusy while it runs and logs failures instead of rethrowing them.
 * Report item type messages go to the base screen only when their governance config id matches and
 * graph items exist.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SKGovernance.Services.Contracts;
using Cyrenex.SKGovernance.Services.DashBoard;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls;
using Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Reports
{
    public class ListLibraryAnalyticsViewModel : AnalyticsBaseScreen, IHandle<RefreshGraphItemMessage>,
        IHandle<ReportItemTypeMessage>
    {
        private int listsCount;

        public int ListsCount
        {
            get { return listsCount; }
            set
            {
                listsCount = value;
                NotifyOfPropertyChange(() => ListsCount);
            }
        }

        private int librariesCount;

        public int LibrariesCount
        {
            get { return librariesCount; }
            set
            {
                librariesCount = value;
                NotifyOfPropertyChange(() => LibrariesCount);
            }
        }

        private int totalItemsCount;

        public int TotalItemsCount
        {
            get { return totalItemsCount; }
            set
            {
                totalItemsCount = value;
                NotifyOfPropertyChange(() => TotalItemsCount);
            }
        }

        private int inActivityListsLibrariesCount;

        public int InActivityListsLibrariesCount
        {
            get { return inActivityListsLibrariesCount; }
            set
            {
                inActivityListsLibrariesCount = value;
                NotifyOfPropertyChange(() => InActivityListsLibrariesCount);
            }
        }


        /// <summary>
        /// Passes null as the base constructor's final argument, and the body adds nothing of its
        /// own.
        /// </summary>
        public ListLibraryAnalyticsViewModel(Guid parentId,

            IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator,
            List<SMResource> sMResources,
            Connection connection,
            ReportModule reportModule) : base(parentId, governanceBaseFactory, eventAggregator, sMResources,
            reportModule,
            connection, null)
        {
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it, and any failure shows up only through
        /// the catch, which logs it with the current governance config's logger.
        /// </summary>
        public async void FetchTenantSiteObjectsCounts(AuditFilter auditFilter)
        {
            try
            {

                IsBusy = true;
                IStatistics statisticts = GovernanceBaseFactory.GetInstance<IStatistics>();

                // This one statistics call supplies all three card totals before the inactivity
                // query runs.
                var spWeb = await statisticts.GetListAndLibrariesCount(SMResources);

                ListsCount = spWeb.ListsCount;
                LibrariesCount = spWeb.LibraryCount;
                TotalItemsCount = spWeb.ItemsCount;

                // The list analytics service is disposed when the block ends, even if the
                // inactivity query throws.
                using (IListAnalytics listAnalytics = GovernanceBaseFactory.GetInstance<IListAnalytics>())
                {
                    List<SPListProperties> sPLists= await listAnalytics.GetListsWithNoActivities(SMResources,auditFilter);
                    // The card keeps only how many lists came back, not their details.
                    InActivityListsLibrariesCount = sPLists.Count;
                }
            }
            catch (Exception e)
            {
                GovernanceConfig.Logger.LogException(e, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Handle(RefreshGraphItemMessage message)
        {
            try
            {
                // Refresh messages whose view model id differs from this screen's parent id are
                // ignored.
                if (ParentViewModelId == message.ViewModelId)
                {
                    // The config is replaced before the fetch starts, so the fetch's error logging
                    // uses the new config's logger.
                    GovernanceConfig = message.GovernanceConfig;
                    FetchTenantSiteObjectsCounts(message.AuditFilter);
                }
            }
            catch (Exception e)
            {
                GovernanceConfig.Logger.LogException(e, "");
            }
            finally
            {
                // The fetch is not awaited, so this runs as soon as the fetch first yields and
                // does not wait for the fetch's own reset.
                IsBusy = false;
            }

        }

        public void OnCardClicked(ReportItemType reportItemType)
        {
            // The date filter on the view-all message is always three months, whatever audit
            // filter the counts were fetched with.
            EventAggregator.PublishOnUIThread(new ViewAllMessage
            {
                ReportModule = ReportModule,
                ReportItemType = reportItemType,
                ChartControlType = ChartControlType.AllItem,
                ChildViewModelId = ViewModelId,
                ViewModel = ParentViewModelId,
                SelectedResources = SMResources,
                SelectedDateFilter=DateFilter.ThreeMonths
            });
        }

        public async void Handle(ReportItemTypeMessage message)
        {
            // The GraphItems null check skips messages that arrive before any graph items exist.
            if (message.ChartCoreViewModel.GovernanceConfig.Id == GovernanceConfig.Id && GraphItems != null)
            {
                await PerformReportItemMessageAction(message);
            }
        }
    }
}
