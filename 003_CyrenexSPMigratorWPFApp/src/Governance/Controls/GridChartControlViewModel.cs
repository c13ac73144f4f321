/*
 * Picks and sets up the grid-and-chart widget for one report type. The constructor stores the
 * width and initial date filter, records the report type and then builds the matching grid view
 * model. That grid view model is exposed through GridControlBase for the view to bind to. The new
 * grid gets a copy of this screen's date filter and range before its own GenerateChartControl
 * runs. This lets each report type share one host screen while the grid view models do the
 * type-specific work.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Hosts a single GridControlBase chosen from the report type given at construction. It passes
    /// on the parent id, config, event aggregator, resources, module and connection that it holds
    /// through ChartControlsBaseScreen.
    /// </summary>
    public class GridChartControlViewModel : ChartControlsBaseScreen
    {
        #region properties

        /// <summary>
        /// Raises a change notification on every set, so a bound view picks up a new width at once.
        /// The constructor starts it at minWidth, which is 440 unless the caller passes another
        /// value.
        /// </summary>
        public int Width
        {
            get { return width; }
            set
            {
                width = value;
                NotifyOfPropertyChange(() => Width);
            }
        }

        private int width;

        /// <summary>
        /// Holds the grid view model built by GenrateChartControl. It stays null for
        /// ReportItemType.Empty and for any type the switch does not list. The setter notifies so
        /// the view can rebind when the grid is assigned.
        /// </summary>
        public GridControlBase GridControlBase
        {
            get
            {
                return gridControlBase;
            }
            set
            {
                gridControlBase = value;
                NotifyOfPropertyChange(() => GridControlBase);
            }
        }

        private GridControlBase gridControlBase;

        #endregion

        #region Constructor

        public GridChartControlViewModel(Guid parentId, IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator, List<SMResource> sMResources, ReportModule reportModule, ReportItemType reportItemType, Connection connection = null, int minWidth = 440, bool showCard = false, AuditFilter auditFilter = null)
                                  : base(parentId, governanceBaseFactory, eventAggregator, sMResources, reportModule, connection)
        {
            // IsLoadedManually is true for the whole of the setup below and is reset only on the
            // last line of the constructor.
            IsLoadedManually = true;

            Width = minWidth;
            // This must run before GenrateChartControl, because the new grid copies
            // SelectedDateFilter, FromDate and ToDate from this screen. If the order were swapped,
            // the grid would copy values the filter had not yet set.
            InitializeDateFilter(auditFilter);

            // The grid constructors read SelectedReportItemType rather than the parameter, so this
            // assignment has to come first.
            SelectedReportItemType = reportItemType;
            GenrateChartControl(reportItemType, showCard);

            IsLoadedManually = false;
        }

        /// <summary>
        /// Maps the report type to one grid view model class and gives it the shared context. For
        /// example, DL goes to SMUserGridChartControlViewModel and SPFolder goes to
        /// SPFolderGridChartControlViewModel. Several types can share one class, and the class then
        /// gets the exact type through SelectedReportItemType. After that, the new grid is synced
        /// to this screen's date filter and asked to build itself.
        /// </summary>
        private void GenrateChartControl(ReportItemType reportItemType, bool showCard)
        {
            switch (reportItemType)
            {
                case ReportItemType.SeatRegistrationBlockedUsers:
                case ReportItemType.AllUsersReport:
                case ReportItemType.ActiveUserAccounts:
                case ReportItemType.ExternalUsers:
                case ReportItemType.DisabledAccounts:
                case ReportItemType.StaleUserAccounts:
                case ReportItemType.HybridUsers:
                case ReportItemType.DL:
                    GridControlBase = new SMUserGridChartControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
                case ReportItemType.UserStatisticsReport:
                    GridControlBase = new UserStatisticsGridControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
                case ReportItemType.AllWebs:
                case ReportItemType.CreatedWebs:
                    GridControlBase = new SMWebGridChartControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
                case ReportItemType.UserWiseUserPrevileges:
                    GridControlBase = new UserPrevilegesGridChartControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
                case ReportItemType.UserGroupWiseUserPrevileges:
                    GridControlBase = new GroupStatisticsGridControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
                case ReportItemType.TenantSite:
                    GridControlBase = new SPSiteGridChartControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
                case ReportItemType.TenantUserList:
                case ReportItemType.TenantGroup:
                    GridControlBase = new SP0365TeanantGridViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
                case ReportItemType.AllGroups:
                case ReportItemType.CreatedGroups:
                case ReportItemType.LotusnotesGroups:
                case ReportItemType.UnlicensedLotusnotesGroups:
                    GridControlBase = new SMResourceGridChartControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
                // ElementFlyOutReport, AzureTeam and File all share the resource-permission grid.
                case ReportItemType.ElementFlyOutReport:
                case ReportItemType.AzureTeam:
                case ReportItemType.File:
                    GridControlBase = new ResourcePermissionUsageGridChartControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
                // No grid is built for Empty, so GridControlBase stays null and the setup block
                // below is skipped. Any type not listed in this switch ends up the same way.
                case ReportItemType.Empty:
                    break;
                case ReportItemType.SPListList:
                case ReportItemType.SPListListDocument:
                case ReportItemType.SPListListEmail:
                case ReportItemType.SPListListImage:
                case ReportItemType.SPListNormal:
                case ReportItemType.SPListDocument:
                case ReportItemType.SPListEmail:
                case ReportItemType.SPListGenericList:
                case ReportItemType.SPListPlannerList:
                case ReportItemType.SPListImage:
                case ReportItemType.SPListIssue:
                case ReportItemType.SPListAnnouncements:
                case ReportItemType.SPListCalendar:
                case ReportItemType.SPListContacts:
                case ReportItemType.SPListDiscussionBoard:
                case ReportItemType.SPListTasks:
                case ReportItemType.List:
                case ReportItemType.Workflow:
                case ReportItemType.SPListWorkFlowHistory:
                    // Only this grid receives showCard, after a fixed false argument. For every
                    // other type, showCard has no effect.
                    GridControlBase = new SPListPropertiesGridControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection, false, showCard);
                    break;
                case ReportItemType.Team:
                case ReportItemType.Channel:
                case ReportItemType.Message:
                case ReportItemType.Conversation:
                    GridControlBase = new SMItemGridChartControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
                case ReportItemType.SharedFile:
                case ReportItemType.SharedFolder:
                    GridControlBase = new DocumentAnalyticsGridChartControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
                case ReportItemType.SPFolder:
                    GridControlBase = new SPFolderGridChartControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
                case ReportItemType.SPItem:
                    GridControlBase = new SPItemGridChartControlViewModel(ParentViewModelId, GovernanceConfig, EventAggregator, SelectedReportItemType, ReportModule, SMResources, Connection);
                    break;
            }
            // This guards the Empty case and any unlisted type, where no grid was created.
            if (GridControlBase != null)
            {
                // The child's IsLoadedManually is true while the date filter, FromDate and ToDate
                // are copied, and is reset before GenerateChartControl runs.
                GridControlBase.IsLoadedManually = true;
                GridControlBase.SelectedDateFilter = SelectedDateFilter;
                GridControlBase.FromDate = FromDate;
                GridControlBase.ToDate = ToDate;
                GridControlBase.IsLoadedManually = false;
                // This is called last, after the date values are copied, so the grid builds its
                // chart for the type chosen above with the date range this screen started with.
                GridControlBase.GenerateChartControl(SelectedReportItemType);
            }
        }

        #endregion
    }
}
