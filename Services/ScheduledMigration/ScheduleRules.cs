using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels;
using Newtonsoft.Json;
using System;

namespace Cyrenex.SPMigrator.Services.ScheduledMigration
{
    /// <summary>
    /// When a scheduled job runs next. Times are local, as the schedule screens take them.
    /// A one-time job runs at its ScheduledDate (unless it follows a parent job, which the runner
    /// checks); a repeating job runs on its interval's slots between StartsFrom and EndsOn, the
    /// first slot after its last run. A slot missed while the program was closed is run once.
    /// </summary>
    public static class ScheduleRules
    {
        /// <summary>The job's next run after its last one, or null when there is none on the clock.</summary>
        public static DateTime? NextRun(ScheduledItem item)
        {
            if (item.ScheduleInterval == ScheduleInterval.None)
            {
                if (FollowsParent(item))
                    return null;
                return item.LastRan >= item.ScheduledDate ? (DateTime?)null : item.ScheduledDate;
            }

            // The first slot strictly after "from": the last run, or just before the start.
            var from = item.LastRan == DateTime.MinValue || item.LastRan < item.StartsFrom ? item.StartsFrom.AddTicks(-1) : item.LastRan;
            DateTime? next = NextSlot(item, from);
            if (next != null && item.EndsOn != DateTime.MinValue && next > item.EndsOn)
                return null;
            return next;
        }

        /// <summary>A job in the queue whose next run has come.</summary>
        public static bool IsDue(ScheduledItem item, DateTime now)
        {
            if (item.MigrationStatus != ScheduledMigrationStatus.Scheduled)
                return false;
            var next = NextRun(item);
            return next != null && next <= now;
        }

        /// <summary>A repeating job whose end date has passed.</summary>
        public static bool IsExpired(ScheduledItem item, DateTime now)
        {
            return item.ScheduleInterval != ScheduleInterval.None && item.EndsOn != DateTime.MinValue && item.EndsOn < now;
        }

        /// <summary>A job that runs after another job (its parent, or a master job) instead of on the clock.</summary>
        public static bool FollowsParent(ScheduledItem item)
        {
            return item.ParentId != 0 && item.ParentId != item.Id;
        }

        private static DateTime? NextSlot(ScheduledItem item, DateTime from)
        {
            switch (item.ScheduleInterval)
            {
                case ScheduleInterval.Hourly:
                    var hourly = Config<Hourly>(item) ?? new Hourly();
                    int every = hourly.Hours > 0 ? hourly.Hours : 1;
                    if (hourly.Interval == GovernanceInterval.Day)
                    {
                        // Every N days at the set time, counted from the first such time on or after the start.
                        var anchor = item.StartsFrom.Date + hourly.Time;
                        if (anchor < item.StartsFrom)
                            anchor = anchor.AddDays(1);
                        return anchor > from ? anchor : anchor.AddDays(every * (Math.Floor((from - anchor).TotalDays / every) + 1));
                    }
                    var step = TimeSpan.FromHours(every);
                    if (item.StartsFrom > from)
                        return item.StartsFrom;
                    return item.StartsFrom + TimeSpan.FromTicks(step.Ticks * ((from - item.StartsFrom).Ticks / step.Ticks + 1));
                case ScheduleInterval.Daily:
                    var daily = Config<Daily>(item);
                    if (daily == null)
                        return null;
                    var day = from.Date + daily.Time;
                    return day > from ? day : day.AddDays(1);
                case ScheduleInterval.Weekly:
                    var weekly = Config<Weekly>(item);
                    if (weekly == null)
                        return null;
                    var week = from.Date + weekly.Time;
                    while (week <= from || week.DayOfWeek != weekly.Day)
                        week = week.AddDays(1);
                    return week;
                case ScheduleInterval.Monthly:
                    var monthly = Config<Monthly>(item);
                    if (monthly == null)
                        return null;
                    // The set day of the month, or the month's last day when it is shorter.
                    for (var month = new DateTime(from.Year, from.Month, 1); ; month = month.AddMonths(1))
                    {
                        var slot = month.AddDays(Math.Min(monthly.SchduleDate.Day, DateTime.DaysInMonth(month.Year, month.Month)) - 1) + monthly.SchduleDate.TimeOfDay;
                        if (slot > from)
                            return slot;
                    }
                default:
                    return null;
            }
        }

        private static T Config<T>(ScheduledItem item) where T : class
        {
            return string.IsNullOrWhiteSpace(item.ScheduleConfig) ? null : JsonConvert.DeserializeObject<T>(item.ScheduleConfig);
        }
    }
}
