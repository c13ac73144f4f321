using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.SPHelper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using NormeZo.ChartControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// A bar widget (AnalyticsBaseScreen's ChartControlType.Bar; the dashboard's "report on last
    /// activity"): the audit rows of the widget's period counted per day, or, for the user, site,
    /// list and sharing reports, per user, site or list (the ten with the most rows).
    /// </summary>
    public class SeriesBarChartControlViewModel : ChartControlsBaseScreen
    {
        private List<string> labels = new List<string>();
        private double maxY;

        public SeriesBarChartControlViewModel(Guid parentId, IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator, List<SMResource> sMResources, ReportModule reportModule, ReportItemType reportItemType, Connection connection, AuditFilter auditFilter = null)
            : base(parentId, governanceBaseFactory, eventAggregator, sMResources, reportModule, connection)
        {
            SelectedReportItemType = reportItemType;
            IsLoadedManually = true;
            InitializeDateFilter(auditFilter);
            IsLoadedManually = false;
            NoItemsFoundMsg = "No data available with the specified criteria";
            Title = reportItemType == ReportItemType.ReportOnLastActivity ? "Activities" : reportItemType.GetEnumDescription();
            Task.Run(LoadAsync);
        }

        /// <summary>The X axis labels (days, or the users, sites or lists counted).</summary>
        public List<string> Labels { get => labels; set { labels = value; NotifyOfPropertyChange(() => Labels); } }

        public double MaxY { get => maxY; set { maxY = value; NotifyOfPropertyChange(() => MaxY); } }

        private async Task LoadAsync()
        {
            try
            {
                HasItems = IsBusy = true;
                FillAuditFilter();
                var rows = await GovernanceBaseFactory.GetInstance<ISPDataProvider>().GetAuditReports(SMResources, AuditFilter);
                Func<AuditReportView, string> category = null;
                switch (SelectedReportItemType)
                {
                    case ReportItemType.UsersByFrequency:
                    case ReportItemType.UserWithUnusualActivity:
                    case ReportItemType.ActiveSharingLinkByUsers:
                    case ReportItemType.UserPermission:
                    case ReportItemType.SharedSiteUsers:
                        category = AuditActivitySeries.User;
                        break;
                    case ReportItemType.TotalSite:
                    case ReportItemType.SiteAccessList:
                    case ReportItemType.SharedSites:
                    case ReportItemType.GuestSite:
                    case ReportItemType.AverageTimeofaSite:
                        category = r => r.SiteTitle ?? r.SiteUrl;
                        break;
                    case ReportItemType.ListActivity:
                        category = r => r.ListTitle;
                        break;
                }
                (SeriesCollection Series, double MaxY) chart;
                if (category == null)
                {
                    // Per day of the period, from its first day.
                    var start = AuditActivitySeries.Start(AuditFilter);
                    var data = AuditActivitySeries.PerDay(rows, null, "Activities");
                    Labels = ChartHelper.GetDateRange(start, DateTime.Now).Select(d => d.ToShortDateString()).ToList();
                    chart = await ChartHelper.GeneratSeriesBarChart(data, true, start);
                }
                else
                {
                    var data = AuditActivitySeries.PerCategory(rows.Where(r => !string.IsNullOrEmpty(category(r))), category, null, "Activities");
                    Labels = data.FirstOrDefault()?.Activities.Select(a => a.Name).ToList() ?? new List<string>();
                    chart = await ChartHelper.GeneratSeriesBarChart(data);
                }
                SeriesCollection = chart.Series;
                MaxY = chart.MaxY;
                HasItems = chart.Series != null;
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
            if (!IsLoadedManually) RefreshReport();
        }

        public override void RefreshReport()
        {
            if (SMResources?.Count > 0)
                Task.Run(LoadAsync);
        }

        /// <summary>Opens the report's full grid on the parent screen (the dashboard opens the audit grid for Bar).</summary>
        public void ViewAll()
        {
            PublishViewAllMessage(ChartControlType.Bar);
        }
    }
}
