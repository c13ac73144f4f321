/*
 * Draws one report widget's audit rows as stacked bars, titled with the report type's enum
 * description. Draw groups the rows by a key chosen from the report type. Within each group it
 * splits the rows by the description of their operation, so each stack segment is one operation.
 * The grouped data goes to ChartHelper.GeneratStackChart. The series, labels, Y maximum and
 * HasItems are stored for the view.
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
    /// A stacked bar widget (AnalyticsBaseScreen's ChartControlType.StackedBar): the audit rows of
    /// the widget's period per user (the ten most active; per site for the all-sites statistics,
    /// per hour of the day for the time-of-day report), each bar stacked by operation.
    /// </summary>
    public class StackedBarChartViewModel : AuditChartControlBase
    {
        public StackedBarChartViewModel(Guid parentId, IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator, List<SMResource> sMResources, ReportModule reportModule, ReportItemType reportItemType, Connection connection, AuditFilter auditFilter = null)
            : base(ChartControlType.StackedBar, reportItemType.GetEnumDescription(), parentId, governanceBaseFactory, eventAggregator, sMResources, reportModule, reportItemType, connection, auditFilter)
        {
        }

        protected override async Task Draw(List<AuditReportView> rows)
        {
            Func<AuditReportView, string> category;
            // Every report type not named below groups by user.
            switch (SelectedReportItemType)
            {
                case ReportItemType.UserStatisticsFromAllSites:
                    category = r => r.SiteTitle ?? r.SiteUrl;
                    break;
                case ReportItemType.AverageActionsTimeofaDay:
                    // The key is the row's local hour padded to two digits. A row created at 14:05
                    // local time gives "14:00"; one at 7:30 gives "07:00".
                    category = r => r.CreationTime.ToLocalTime().Hour.ToString("00") + ":00";
                    break;
                default:
                    category = AuditActivitySeries.User;
                    break;
            }
            // Rows with an empty key are dropped before grouping. The third argument makes each
            // operation its own stacked part of a bar.
            var data = AuditActivitySeries.PerCategory(rows.Where(r => !string.IsNullOrEmpty(category(r))), category, r => r.Operation.GetEnumDescription(), null);
            Labels = data.FirstOrDefault()?.Activities.Select(a => a.Name).ToList() ?? new List<string>();
            var chart = await ChartHelper.GeneratStackChart(data);
            SeriesCollection = chart.Series;
            MaxY = chart.MaxY;
            // HasItems is true whenever a series collection comes back, even an empty one.
            HasItems = chart.Series != null;
        }
    }
}
