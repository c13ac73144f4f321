/*
 * Supplies one doughnut chart for the governance reports, choosing its title and data source by
 * the report item type given at construction. The constructor sets up the date filter, the
 * chart-click command and the empty-data message, then starts the matching Prepare method on a
 * background task. Each Prepare method raises HasItems and IsBusy, fetches rows from an analytics
 * service, turns them into a series collection through ChartHelper and clears IsBusy when done.
 * RefreshReport and DateFilterChanged rerun the same selection, and ExportData hands the current
 * date selection to a grid view model that writes the export for two of the report types.
 */
using Caliburn.Micro;
using DocumentFormat.OpenXml.VariantTypes;
using Cyrenex.SKGovernance.Services;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Common;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Collections.Generic;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NormeZo.ChartControls;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    public class DoughnutChartControlViewModel : ChartControlsBaseScreen
    {
        /// <summary>
        /// Starts visible; PreparePermissionsLevelUsage collapses it, so the permission-level chart
        /// shows no action controls.
        /// </summary>
        Visibility actionsVisibility = Visibility.Visible;
        public Visibility ActionsVisibility
        {
            get { return actionsVisibility; }
            set
            {
                actionsVisibility = value;
                NotifyOfPropertyChange(() => ActionsVisibility);
            }
        }

        /// <summary>
        /// Defaults to Visible, the enum's zero value; only the PermLevelUsage branch of
        /// GenrateChartControl collapses it.
        /// </summary>
        Visibility viewAllVisibility;
        public Visibility ViewAllVisibility
        {
            get { return viewAllVisibility; }
            set
            {
                viewAllVisibility = value;
                NotifyOfPropertyChange(() => ViewAllVisibility);
            }
        }

        #region constructor   

        /// <summary>
        /// connction is handed to the base constructor; auditFilter may be left null and is passed
        /// as is to InitializeDateFilter.
        /// </summary>
        public DoughnutChartControlViewModel(Guid parentId, IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator, List<SMResource> sMResources, ReportModule reportModule, ReportItemType reportItemType, Connection connction, AuditFilter auditFilter = null)
            : base(parentId, governanceBaseFactory, eventAggregator, sMResources, reportModule, connction)
        {
            SelectedReportItemType = reportItemType;
            // IsLoadedManually is true only while InitializeDateFilter runs, so any
            // DateFilterChanged call in that window does not start RefreshReport; the chart is
            // built by the call at the end of the constructor.
            IsLoadedManually = true;
            InitializeDateFilter(auditFilter);
            IsLoadedManually = false;
            // Collapsed for every report type here; PrepareDocumentActivitiesByDepartments makes
            // it visible again.
            DateFilterVisibility = Visibility.Collapsed;
            ChartClick = new RelayCommand(ButtonClickRun, null);
            NoItemsFoundMsg = "No data available with the specified criteria";
            GenrateChartControl(reportItemType);
        }
        #endregion

        #region ActionButton_Click
        private void ButtonClickRun(object obj)
        {
            // Clicks on the permission-level chart do nothing; for the other types a ChartPoint
            // parameter leads to a ChartButtonClick message whose payload is the clicked series
            // title.
            if (SelectedReportItemType != ReportItemType.PermLevelUsage && obj is ChartPoint chartPoint)
            {
                PublishViewAllMessage(ChartControlType.ChartButtonClick, chartPoint.SeriesView.Title);
            }
        }
        #endregion

        private void GenrateChartControl(ReportItemType reportItemType)
        {
            // Report types not listed fall to default, which leaves the title and chart untouched.
            switch (reportItemType)
            {
                case ReportItemType.UserActivityByPlatForm:
                    Title = "Activities by platform";
                    // Task.Run starts the async void method on a thread-pool thread without
                    // awaiting it, so the constructor and RefreshReport return at once; every
                    // Prepare method catches and logs its own errors.
                    Task.Run(PrepareActivitiesByPlatform);
                    break;
                case ReportItemType.ExSharingSettings:
                    Title = "External sharing settings & sites count";
                    Task.Run(PrepareShareingSitesChart);
                    break;
                case ReportItemType.PermLevelUsage:
                    ViewAllVisibility = Visibility.Collapsed;
                    Title = "Permission levels usage";
                    Task.Run(PreparePermissionsLevelUsage);
                    break;
                case ReportItemType.DocumentActivitiesByDepartment:
                    {
                        Title = "Document activities by department";
                        Task.Run(PrepareDocumentActivitiesByDepartments);
                    }
                    break;
                default:
                    break;
            }
        }

        private async void PrepareActivitiesByPlatform()
        {
            try
            {
                // HasItems is set true up front and turned false only when ChartHelper returns no
                // series, so after an exception HasItems stays true while IsBusy is still reset in
                // finally.
                HasItems = IsBusy = true;
                FillAuditFilter();
                // Uses a fixed window from seven days before now up to now, not the date filter;
                // calling it at 10:00 covers from 10:00 a week earlier.
                var activities = await UserAnalytics.GetActivitiesByPlatform(Connection, SMResources, DateTime.Now.AddDays(-7), DateTime.Now);
                var chart = await ChartHelper.GenerateDoughnutGraph(activities);
                if (chart.Item1 != null)
                {
                    SeriesCollection = chart.Item1;
                }
                else
                {
                    HasItems = false;
                }
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async void PrepareShareingSitesChart()
        {
            try
            {
                HasItems = IsBusy = true;
                FillAuditFilter();
                // Takes only SMResources; neither Connection nor the date filter shapes this
                // chart.
                List<ActivityData> activities = await SharingAnalytics.GetSharingSettingsAndSitesCount(SMResources);
                var chart = await ChartHelper.GenerateDoughnutGraph(activities);
                if (chart.Item1 != null)
                {
                    SeriesCollection = chart.Item1;
                }
                else
                {
                    HasItems = false;
                }
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async void PreparePermissionsLevelUsage()
        {
            try
            {
                HasItems = IsBusy = true;
                FillAuditFilter();
                ActionsVisibility = Visibility.Collapsed;
                var activities = await SecurityAnalytics.GetPermissionLevelUsage(Connection, SMResources, false, false);
                var chart = await ChartHelper.GenerateDoughnutGraph(activities);
                if (chart.Item1 != null)
                {
                    SeriesCollection = chart.Item1;
                }
                else
                {
                    HasItems = false;
                }
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async void PrepareDocumentActivitiesByDepartments()
        {
            try
            {
                HasItems = IsBusy = true;
                // Only this report type shows the date filter, and FillAuditFilter runs before
                // AuditFilter is passed to the query.
                DateFilterVisibility = Visibility.Visible;
                FillAuditFilter();
                var activities = await DocumentAnalytics.GetDocumentActivitiesByDepartment(Connection, SMResources, AuditFilter);
                var chart = await ChartHelper.GenerateDoughnutGraph(activities);
                if (chart.Item1 != null)
                {
                    SeriesCollection = chart.Item1;
                }
                else
                {
                    HasItems = false;
                }
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void DateFilterChanged()
        {
            // Refreshes only once the constructor has finished initializing the date filter.
            if (!IsLoadedManually) RefreshReport();
        }

        public override void RefreshReport()
        {
            try
            {
                // An empty resource list leaves the current chart as it is; a null list throws
                // here and the exception is logged.
                if (SMResources.Count > 0)
                    GenrateChartControl(SelectedReportItemType);
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
        }

        public async void ExportData()
        {
            try
            {
                // Unchecks the ellipsis toggle before the export starts.
                IsEllipsesButtonChecked = false;
                GovernanceConfig.Logger.LogInfoMessage($"[ExportReport]:Started");
                IsBusy = true;
                // Built from the currently selected date filter and range rather than from the
                // base AuditFilter.
                AuditFilter auditFilter = new AuditFilter
                {
                    DateFilter = SelectedDateFilter,
                    FromDateTime = FromDate,
                    ToDateTime = ToDate,
                    Limit = 0,
                };
                // Only department document activities and external sharing settings export; for
                // other types nothing is written, yet both log lines still appear.
                switch (SelectedReportItemType)
                {
                    case ReportItemType.DocumentActivitiesByDepartment:
                        {
                            // A grid view model is created just for this export and dropped once
                            // it completes; GetNameByReportItemType supplies the export name.
                            AuditReportGridControlViewModel auditreport = new AuditReportGridControlViewModel(GovernanceConfig, SelectedReportItemType, ReportModule, SMResources, Connection);
                            await auditreport.StartExportingGraphData(auditFilter, GetNameByReportItemType());
                            auditreport = null;
                            break;
                        }
                    case ReportItemType.ExSharingSettings:
                        {
                            var spO365Tenant = new SP0365TeanantGridViewModel(GovernanceConfig, SelectedReportItemType, ReportModule, SMResources, Connection);
                            await spO365Tenant.StartExportingGraphData(auditFilter, GetNameByReportItemType());
                            spO365Tenant = null;
                            break;
                        }
                    default:
                        break;
                }
                GovernanceConfig.Logger.LogInfoMessage($"[ExportReport]:Completed");
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

    }
}
