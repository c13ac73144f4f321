/*
 * Turns audit rows into per-day line series for a line widget. Draw splits the rows into series
 * according to SelectedReportItemType, labels the x-axis with one date per day from the filter's
 * start up to now, and then either hands the built series and y-axis maximum to the widget or
 * clears them. SetPeriod pins the two this-week report types to the last seven days on the shared
 * AuditFilter, which Draw also reads to find the start date.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// A line widget (AnalyticsBaseScreen's ChartControlType.Line): the activities of the widget's
    /// period per day, one line per operation, user, file type or site as the report type says.
    /// The activities are the audit rows Services SPDataProvider gives for the resources.
    /// </summary>
    public class LineSeriesControlViewModel : AuditChartControlBase
    {
        public LineSeriesControlViewModel(Guid parentId, IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator, List<SMResource> sMResources, ReportModule reportModule, ReportItemType reportItemType, Connection connection, AuditFilter auditFilter = null)
            : base(ChartControlType.Line, reportItemType.GetEnumDescription(), parentId, governanceBaseFactory, eventAggregator, sMResources, reportModule, reportItemType, connection, auditFilter)
        {
        }

        /// <summary>The "this week" widgets always read the last seven days.</summary>
        protected override void SetPeriod()
        {
            // Only these two report types are changed; every other type keeps whatever date filter
            // AuditFilter already holds.
            if (SelectedReportItemType == ReportItemType.ActivityTrendThisWeek || SelectedReportItemType == ReportItemType.UserActivityThisWeek)
                AuditFilter.DateFilter = DateFilter.Last7Days;
        }

        protected override async Task Draw(List<AuditReportView> rows)
        {
            List<ActivityData> data;
            switch (SelectedReportItemType)
            {
                case ReportItemType.ActivityTrendThisWeek:
                case ReportItemType.UserHealth:
                    data = AuditActivitySeries.PerDay(rows, r => r.Operation.GetEnumDescription(), null);
                    break;
                case ReportItemType.UserActivityThisWeek:
                    data = AuditActivitySeries.PerDay(rows, AuditActivitySeries.User, null);
                    break;
                case ReportItemType.FileExtensionAnalysis:
                    // Rows without a file extension are dropped, so no series is keyed by an empty
                    // extension.
                    data = AuditActivitySeries.PerDay(rows.Where(r => !string.IsNullOrEmpty(r.SourceFileExtension)), r => r.SourceFileExtension, null);
                    break;
                case ReportItemType.SiteGrowthTrend:
                case ReportItemType.SiteGrowthTrendStorage:
                    // The site title is used when present, else the site URL, so a row without a
                    // title still falls into a named series.
                    data = AuditActivitySeries.PerDay(rows, r => r.SiteTitle ?? r.SiteUrl, null);
                    break;
                default:
                    // Any report type not listed above passes no key selector, only the fixed name
                    // "Activities".
                    data = AuditActivitySeries.PerDay(rows, null, "Activities");
                    break;
            }
            // The same start date feeds both the axis labels and GenerateLineSeriesGraph.
            var start = AuditActivitySeries.Start(AuditFilter);
            Labels = ChartHelper.GetDateRange(start, DateTime.Now).Select(d => d.ToShortDateString()).ToList();
            // When no count is above zero, any earlier series is cleared and the widget is marked
            // empty instead of drawing.
            if (ChartHelper.GetMaxActivityDataCount(data) > 0)
            {
                var chart = await ChartHelper.GenerateLineSeriesGraph(data, true, start);
                SeriesCollection = chart.Series;
                MaxY = chart.MaxY;
            }
            else
            {
                SeriesCollection = null;
                HasItems = false;
            }
        }
    }
}
