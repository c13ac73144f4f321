/*
 * Shows one schedule configuration and its jobs, with change-notifying properties for a bound
 * view. Setting Jobs also sets NoOfJobs to the list's count, or 0 for null. NextRunTime is
 * recomputed on every read from the first job in Jobs only. That step also refreshes Status,
 * LastRun and EndsOn from the first job, so those three are updated only when NextRunTime is read.
 * With no jobs the computed next run is MinValue.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Scheduled
{
    public class ScheduledConfigView : PropertyChangedBase
    {
        string status;
        public string Status { get { return status; } set { status = value; NotifyOfPropertyChange(() => Status); } }
        bool isSelected;
        public bool IsSelected { get { return isSelected; } set { isSelected = value; NotifyOfPropertyChange(() => IsSelected); } }
        public DateTime NextRunTime { get { return GetNextRunTime().ToLocalTime(); } }
        int noOfJobs;
        public int NoOfJobs { get { return noOfJobs; } set { noOfJobs = value; NotifyOfPropertyChange(() => NoOfJobs); } }
        ScheduleConfigInfo configInfo;
        public ScheduleConfigInfo ConfigInfo { get { return configInfo; } set { configInfo = value; NotifyOfPropertyChange(() => ConfigInfo); } }
        List<ScheduleJobView> jobs;
        /// <summary>
        /// NoOfJobs is updated before Jobs is announced, and a null list counts as 0.
        /// </summary>
        public List<ScheduleJobView> Jobs { get { return jobs; } set { jobs = value; NoOfJobs = value?.Count ?? 0; NotifyOfPropertyChange(() => Jobs); } }
        DateTime lastRun;
        public DateTime LastRun { get { return lastRun; } set { lastRun = value; NotifyOfPropertyChange(() => LastRun); } }
        DateTime endsOn;

        public DateTime EndsOn { get { return endsOn; } set { endsOn = value; NotifyOfPropertyChange(() => EndsOn); } }
        bool isMenuButtonChecked = false;
        public bool IsMenuButtonChecked { get { return isMenuButtonChecked; } set { isMenuButtonChecked = value; NotifyOfPropertyChange(() => IsMenuButtonChecked); } }

        /// <summary>
        /// Turns the first job's status into a label. Only Running and NeverRun differ, and all
        /// other values show Ready.
        /// </summary>
        string GetStatus(ScheduledJobStatus jobStatus)
        {
            switch (jobStatus)
            {
                case ScheduledJobStatus.Running:
                    return "Running";
                case ScheduledJobStatus.NeverRun:
                    return "Never Run";
                case ScheduledJobStatus.Queued:
                case ScheduledJobStatus.Executed:
                case ScheduledJobStatus.Scheduled:
                case ScheduledJobStatus.InternalExecutionError:
                case ScheduledJobStatus.AccountTokenExpired:
                case ScheduledJobStatus.Error:
                default:
                    return "Ready";
            }
        }
        /// <summary>
        /// Returns MinValue when Jobs is null or empty, the first job has never run, or the
        /// interval kind is unknown. It also returns MinValue when a Daily or Weekly configuration
        /// deserializes to null.
        /// </summary>
        DateTime GetNextRunTime()
        {
            if (Jobs != null && Jobs.Count > 0)
            {
                // Only the first job is read. The other jobs in the list affect neither the result
                // nor Status, LastRun and EndsOn.
                var scheduledJobView = Jobs[0];
                Status = GetStatus(scheduledJobView.Status);
                LastRun = scheduledJobView.LastRan;
                EndsOn = scheduledJobView.EndsOn.ToLocalTime();
                if (scheduledJobView.Status == ScheduledJobStatus.NeverRun) return DateTime.MinValue;

                switch (scheduledJobView.ScheduleInterval)
                {
                    case GovernanceScheduleInterval.Hourly:
                        var hour = JsonConvert.DeserializeObject<Hourly>(scheduledJobView.IntervalConfiguration);
                        if (hour.Interval == GovernanceInterval.Hours)
                        {
                            // In Hours mode, a last run within Hours + 1 hours of now gives
                            // LastRan plus Hours. For Hours = 6 and a last run 1 hour ago, that is
                            // five hours from now. Otherwise a future start time is used, and
                            // failing that, now plus two minutes.
                            if (Math.Abs((scheduledJobView.LastRan - DateTime.UtcNow).TotalHours) < hour.Hours + 1)
                                return scheduledJobView.LastRan.AddHours(hour.Hours);
                            if ((scheduledJobView.StartsFrom - DateTime.UtcNow).TotalHours > 0) return scheduledJobView.StartsFrom.ToLocalTime();
                            return DateTime.UtcNow.AddMinutes(2);
                        }
                        else
                        {
                            var startsFrom = scheduledJobView.StartsFrom.ToLocalTime();
                            var Time = Helper.DateTimeHelper.ConvertUTCTimeToLocal(hour.Time);
                            var currentTime = new DateTime(startsFrom.Year, startsFrom.Month, startsFrom.Day, Time.Hours, Time.Minutes, Time.Seconds);
                            // Here Hours is a day count. A last run within Hours + 1 days moves
                            // its local date forward Hours days, at the configured time converted
                            // to local and returned in UTC. Otherwise a still-future first run on
                            // the start date is used, or today plus Hours days.
                            if (Math.Abs((scheduledJobView.LastRan - DateTime.UtcNow).TotalDays) < hour.Hours + 1)
                            {
                                var nextRunDate = scheduledJobView.LastRan.ToLocalTime().Date.AddDays(hour.Hours).Date;
                                var localRunTime = Helper.DateTimeHelper.ConvertUTCTimeToLocal(hour.Time);
                                return new DateTime(nextRunDate.Year, nextRunDate.Month, nextRunDate.Day, localRunTime.Hours, localRunTime.Minutes, localRunTime.Seconds).ToUniversalTime();
                            }
                            else
                            {
                                if ((currentTime - DateTime.Now).TotalDays > 0) return currentTime.ToUniversalTime();
                                var nextRunDate = DateTime.Now.AddDays(hour.Hours).Date;
                                var localRunTime = Helper.DateTimeHelper.ConvertUTCTimeToLocal(hour.Time);
                                return new DateTime(nextRunDate.Year, nextRunDate.Month, nextRunDate.Day, localRunTime.Hours, localRunTime.Minutes, localRunTime.Seconds).ToUniversalTime();
                            }
                        }
                    case GovernanceScheduleInterval.Daily:
                        var Day = JsonConvert.DeserializeObject<Daily>(scheduledJobView.IntervalConfiguration);
                        if (Day != null)
                        {
                            var startsFrom = scheduledJobView.StartsFrom.ToLocalTime();
                            var Time = Helper.DateTimeHelper.ConvertUTCTimeToLocal(Day.Time);
                            var currentTime = new DateTime(startsFrom.Year, startsFrom.Month, startsFrom.Day, Time.Hours, Time.Minutes, Time.Seconds);
                            // A future first run on the start date wins. Next, a last run within
                            // two days gives LastRan plus one day. Otherwise the result is
                            // tomorrow's UTC date at the stored time.
                            if ((currentTime - DateTime.Now).TotalHours > 0) return currentTime.ToUniversalTime();
                            if (Math.Abs((scheduledJobView.LastRan - DateTime.UtcNow).TotalDays) < 2) return scheduledJobView.LastRan.AddDays(1);
                            var nextDate = DateTime.UtcNow.AddDays(1);
                            return new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, Day.Time.Hours, Day.Time.Minutes, Day.Time.Seconds);
                        }
                        return DateTime.MinValue;
                    case GovernanceScheduleInterval.Weekly:
                        var Week = JsonConvert.DeserializeObject<Weekly>(scheduledJobView.IntervalConfiguration);
                        if (Week != null)
                        {
                            var startsFrom = scheduledJobView.StartsFrom.ToLocalTime();
                            var Time = Helper.DateTimeHelper.ConvertUTCTimeToLocal(Week.Time);
                            var currentTime = new DateTime(startsFrom.Year, startsFrom.Month, startsFrom.Day, Time.Hours, Time.Minutes, Time.Seconds);
                            // The first run on the start date is used while it is ahead, whatever
                            // its weekday. It is returned as built from local parts, with no
                            // ToUniversalTime.
                            if ((currentTime - DateTime.Now).TotalHours > 0) return currentTime;
                            // Days counts whole days, so a last run under eight full days away
                            // gives LastRan plus seven days.
                            if (Math.Abs((scheduledJobView.LastRan - DateTime.UtcNow).Days) < 8) return scheduledJobView.LastRan.AddDays(7);
                            // Adding 6 before the modulo keeps the result between 1 and 7 for any
                            // pair of weekdays. If today is Friday (5) and the target is Monday
                            // (1), (1 - 5 + 6) % 7 + 1 = 3. The same weekday gives 7, which the
                            // next line turns into 0 when the configured time has not passed in
                            // UTC.
                            var nextDayDifference = ((int)Week.Day - (int)DateTime.UtcNow.DayOfWeek + 6) % 7 + 1;
                            if (nextDayDifference == 7 && Week.Time >= DateTime.UtcNow.TimeOfDay) nextDayDifference = 0;
                            var nextDate = DateTime.UtcNow.AddDays(nextDayDifference);
                            return new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, Week.Time.Hours, Week.Time.Minutes, Week.Time.Seconds, Week.Time.Milliseconds);
                        }
                        return DateTime.MinValue;
                    case GovernanceScheduleInterval.Monthly:
                        var Month = JsonConvert.DeserializeObject<Monthly>(scheduledJobView.IntervalConfiguration);
                        // SchduleDate gives the day and time of the monthly run. Month.Time,
                        // converted to local, only sets the first-run candidate on the start date.
                        var scheduledTime = Month.SchduleDate;
                        var monthStartsFrom = scheduledJobView.StartsFrom.ToLocalTime();
                        var localTime = Helper.DateTimeHelper.ConvertUTCTimeToLocal(Month.Time);
                        var monthCurrentTime = new DateTime(monthStartsFrom.Year, monthStartsFrom.Month, monthStartsFrom.Day, localTime.Hours, localTime.Minutes, localTime.Seconds);
                        var nextMonthDate = DateTime.MinValue;
                        // The candidate is returned while it is still ahead, and its day is not
                        // checked against the scheduled day.
                        if ((monthCurrentTime - DateTime.Now).TotalHours > 0)
                            return monthCurrentTime;

                        // The current UTC month is used when it has the scheduled day and that day
                        // is still ahead, or is today with its time not yet past.
                        if (Month != null && (Month.SchduleDate.Day > DateTime.UtcNow.Day || (Month.SchduleDate.Day == DateTime.UtcNow.Day && scheduledTime.TimeOfDay >= DateTime.UtcNow.TimeOfDay)) && scheduledTime.Day <= DateTime.DaysInMonth(DateTime.UtcNow.Year, DateTime.UtcNow.Month))
                            return new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, scheduledTime.Day, scheduledTime.Hour, scheduledTime.Minute, scheduledTime.Second);

                        // Scheduled on January 29 to 31: day 29 runs next month only in a leap
                        // year, otherwise in the first later month that has that day.
                        if (scheduledTime.Month == 1 && scheduledTime.Day > 28)
                        {
                            if (scheduledTime.Day == 29 && DateTime.DaysInMonth(DateTime.UtcNow.Year, 2) == 29)
                            {
                                nextMonthDate = DateTime.UtcNow.AddMonths(1);
                                return new DateTime(nextMonthDate.Year, nextMonthDate.Month, scheduledTime.Day, scheduledTime.Hour, scheduledTime.Minute, scheduledTime.Second);
                            }
                            else
                            {
                                // The loop skips months that are too short for the day. Day 30 of
                                // a January schedule seen in January skips February and lands on
                                // day 30 of March.
                                nextMonthDate = DateTime.UtcNow.AddMonths(1);
                                while (DateTime.DaysInMonth(nextMonthDate.Year, nextMonthDate.Month) < scheduledTime.Day) nextMonthDate = nextMonthDate.AddMonths(1);
                                return new DateTime(nextMonthDate.Year, nextMonthDate.Month, scheduledTime.Day, scheduledTime.Hour, scheduledTime.Minute, scheduledTime.Second);
                            }
                        }
                        else if (scheduledTime.Day == 31)
                        {
                            // Day 31 on a schedule whose month is not January goes to next month
                            // if next month has 31 days, and otherwise two months ahead. From June
                            // it lands in July, and from March, where April has 30 days, it lands
                            // in May.
                            switch (DateTime.UtcNow.AddMonths(1).Month)
                            {
                                case 1:
                                case 3:
                                case 5:
                                case 7:
                                case 8:
                                case 10:
                                case 12:
                                    nextMonthDate = DateTime.UtcNow.AddMonths(1);
                                    return new DateTime(nextMonthDate.Year, nextMonthDate.Month, scheduledTime.Day, scheduledTime.Hour, scheduledTime.Minute, scheduledTime.Second);
                                default:
                                    nextMonthDate = DateTime.UtcNow.AddMonths(2);
                                    return new DateTime(DateTime.UtcNow.Year, nextMonthDate.Month, scheduledTime.Day, scheduledTime.Hour, scheduledTime.Minute, scheduledTime.Second);
                            }
                        }
                        else
                        {
                            // Every other scheduled day runs in the next month that has that day.
                            nextMonthDate = DateTime.UtcNow.AddMonths(1);
                            while (DateTime.DaysInMonth(nextMonthDate.Year, nextMonthDate.Month) < scheduledTime.Day) nextMonthDate = nextMonthDate.AddMonths(1);
                            // For example, day 30 seen in January skips February, because it is
                            // too short, and runs on day 30 of March.
                            return new DateTime(nextMonthDate.Year, nextMonthDate.Month, scheduledTime.Day, scheduledTime.Hour, scheduledTime.Minute, scheduledTime.Second);
                        }
                    default:
                        return DateTime.MinValue;
                }
            }
            return DateTime.MinValue;
        }
    }
}
