using Cyrenex.SKGovernance.Services.Analytics;
using Cyrenex.SPMigrator.SKModels.Governance;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Turns the audit rows of a widget's period (Services SPDataProvider.GetAuditReports) into the
    /// series the line, bar and stacked bar widgets draw.
    /// </summary>
    internal static class AuditActivitySeries
    {
        /// <summary>One series per group (all rows in one series when groupBy is null), each the rows counted per day of the period.</summary>
        public static List<ActivityData> PerDay(IEnumerable<AuditReportView> rows, Func<AuditReportView, string> groupBy, string name)
        {
            var groups = groupBy == null
                ? new[] { rows.GroupBy(r => name).FirstOrDefault() }.Where(g => g != null)
                : rows.GroupBy(r => groupBy(r) ?? string.Empty);
            return groups.Select(g => new ActivityData
            {
                Name = g.Key,
                Activities = g.GroupBy(r => r.CreationTime.ToLocalTime().Date).OrderBy(d => d.Key)
                              .Select(d => new ActivityCount { Name = d.Key.ToShortDateString(), ActivityDate = d.Key, Count = d.Count() }).ToList()
            }).ToList();
        }

        /// <summary>
        /// The rows counted by category (x), one series per stack (all in one series named name when
        /// stackBy is null); every series holds every category, in the order of the most rows first.
        /// </summary>
        public static List<ActivityData> PerCategory(IEnumerable<AuditReportView> rows, Func<AuditReportView, string> category, Func<AuditReportView, string> stackBy, string name, int limit = 10)
        {
            var list = rows.ToList();
            var categories = list.GroupBy(r => category(r) ?? string.Empty).OrderByDescending(g => g.Count()).Take(limit).Select(g => g.Key).ToList();
            var stacks = stackBy == null ? new List<string> { name } : list.Select(r => stackBy(r) ?? string.Empty).Distinct().ToList();
            return stacks.Select(stack => new ActivityData
            {
                Name = stack,
                Activities = categories.Select(c => new ActivityCount
                {
                    Name = c,
                    Count = list.Count(r => (category(r) ?? string.Empty) == c && (stackBy == null || (stackBy(r) ?? string.Empty) == stack))
                }).ToList()
            }).ToList();
        }

        /// <summary>The first day of the filter's period (local time), as the date-axis charts start from.</summary>
        public static DateTime Start(AuditFilter filter)
        {
            var from = AuditPeriod.Of(filter, DateTime.UtcNow).From;
            return from == DateTime.MinValue ? DateTime.Today.AddDays(-30) : from.ToLocalTime().Date;
        }

        public static string User(AuditReportView row) => string.IsNullOrEmpty(row.UserName) ? row.UserId : row.UserName;
    }
}
