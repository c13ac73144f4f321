using System;
using Cyrenex.SPMigrator.SKModels.Governance;

namespace Cyrenex.SKGovernance.Services.Analytics
{
    /// <summary>The UTC period a report's AuditFilter names.</summary>
    public static class AuditPeriod
    {
        /// <summary>
        /// From and to (UTC) of the filter's period: the filter's own dates for a custom range
        /// (None or CustomDateRange), otherwise the preset's days back from nowUtc; AllTime and a
        /// missing filter reach back to DateTime.MinValue.
        /// </summary>
        public static (DateTime From, DateTime To) Of(AuditFilter filter, DateTime nowUtc)
        {
            if (filter == null)
                return (DateTime.MinValue, nowUtc);
            switch (filter.DateFilter)
            {
                case DateFilter.None:
                case DateFilter.CustomDateRange:
                    return (filter.FromDateTime?.ToUniversalTime() ?? DateTime.MinValue, filter.ToDateTime?.ToUniversalTime() ?? nowUtc);
                case DateFilter.Last7Days:
                case DateFilter.LastWeek:
                    return (nowUtc.AddDays(-7), nowUtc);
                case DateFilter.Last30Days:
                    return (nowUtc.AddDays(-30), nowUtc);
                case DateFilter.ThreeMonths:
                    return (nowUtc.AddMonths(-3), nowUtc);
                case DateFilter.LastSixMonths:
                case DateFilter.AccessSinceLast180Days:
                    return (nowUtc.AddDays(-180), nowUtc);
                case DateFilter.AccessSinceLast365Days:
                    return (nowUtc.AddDays(-365), nowUtc);
                case DateFilter.AccessAsOfToday:
                    return (nowUtc.Date, nowUtc);
                default:
                    return (DateTime.MinValue, nowUtc);
            }
        }
    }
}
