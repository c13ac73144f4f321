/*
 * Draws one report widget's audit rows as a bar chart. The constructor gives the base class the
 * Bar chart type and a title; the overridden Draw turns the rows it is handed into series, axis
 * labels and a Y maximum. Draw first picks a grouping key from the selected report type. Report
 * types with no key fall back to one bar per day of the widget's period. The results go to the
 * SeriesCollection, MaxY, Labels and HasItems properties, which the chart view reads.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Factory;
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
    public class SeriesBarChartControlViewModel : AuditChartControlBase
    {
        /// <summary>
        /// The title is "Activities" for ReportOnLastActivity and the report type's enum
        /// description for every other type. All other arguments pass to the base class unchanged.
        /// </summary>
        public SeriesBarChartControlViewModel(Guid parentId, IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator, List<SMResource> sMResources, ReportModule reportModule, ReportItemType reportItemType, Connection connection, AuditFilter auditFilter = null)
            : base(ChartControlType.Bar, reportItemType == ReportItemType.ReportOnLastActivity ? "Activities" : reportItemType.GetEnumDescription(), parentId, governanceBaseFactory, eventAggregator, sMResources, reportModule, reportItemType, connection, auditFilter)
        {
        }

        protected override async Task Draw(List<AuditReportView> rows)
        {
            // A null key means the per-day layout. It stays null for any report type the switch
            // below does not list.
            Func<AuditReportView, string> category = null;
            // There is no default case, so a report type missing here is drawn per day rather than
            // per category.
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
                    // Only a null title falls back to the URL. An empty title is kept as the key,
                    // and the row is then dropped by the filter in the per-category branch.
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
                // The same start date is given to the label range and to the chart. This makes
                // both begin on the period's first day.
                var data = AuditActivitySeries.PerDay(rows, null, "Activities");
                // There is one label per date from the start through today, in the short date
                // format of the current culture.
                Labels = ChartHelper.GetDateRange(start, DateTime.Now).Select(d => d.ToShortDateString()).ToList();
                chart = await ChartHelper.GeneratSeriesBarChart(data, true, start);
            }
            else
            {
                // Rows whose key is null or empty are removed before grouping, so no category is
                // built from a missing user, site or list.
                var data = AuditActivitySeries.PerCategory(rows.Where(r => !string.IsNullOrEmpty(category(r))), category, null, "Activities");
                // The labels are the category names of the first series. With no series the axis
                // gets an empty list instead of null.
                Labels = data.FirstOrDefault()?.Activities.Select(a => a.Name).ToList() ?? new List<string>();
                chart = await ChartHelper.GeneratSeriesBarChart(data);
            }
            SeriesCollection = chart.Series;
            MaxY = chart.MaxY;
            // HasItems is true whenever a series collection comes back, even one with no points.
            HasItems = chart.Series != null;
        }
    }
}
