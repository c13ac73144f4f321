/*
 * Wraps one scheduled governance job for display, with change-notifying properties that a bound
 * view can read. The constructor takes the job record, decrypts its user name and turns its status
 * into a short label once. NextRunTime has no backing field. Each read runs GetNextRunTime, which
 * also refreshes LastRun and EndsOn from the job, and the result is then converted to local time.
 * The next run comes from the job's interval kind and its JSON interval configuration, combined
 * with the job's start and last-run times and the current clock.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.SKModels.Helper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Scheduled
{
    public class GovernanceJobView : PropertyChangedBase
    {
        /// <summary>
        /// Both flags start false, and their properties only store and announce what is set on
        /// them.
        /// </summary>
        bool isSelected, isMenuButtonChecked = false;
        public bool IsSelected { get { return isSelected; } set { isSelected = value; NotifyOfPropertyChange(() => IsSelected); } }
        ScheduleJobView scheduledJobView;
        public ScheduleJobView ScheduledJobView { get { return scheduledJobView; } set { scheduledJobView = value; NotifyOfPropertyChange(() => ScheduledJobView); } }
        string status;
        public string Status { get { return status; } set { status = value; NotifyOfPropertyChange(() => Status); } }
        /// <summary>
        /// Recomputed on every read and never announced through NotifyOfPropertyChange, so a bound
        /// view sees a new value only when it reads again. Each read also sets LastRun and EndsOn
        /// as a side effect.
        /// </summary>
        public DateTime NextRunTime { get { return GetNextRunTime().ToLocalTime(); } }
        DateTime lastRun;
        public DateTime LastRun { get { return lastRun; } set { lastRun = value; NotifyOfPropertyChange(() => LastRun); } }
        DateTime endsOn;
        public DateTime EndsOn { get { return endsOn; } set { endsOn = value; NotifyOfPropertyChange(() => EndsOn); } }
        string userName;
        public string UserName { get { return userName; } set { userName = value; NotifyOfPropertyChange(() => UserName); } }

        public bool IsMenuButtonChecked { get { return isMenuButtonChecked; } set { isMenuButtonChecked = value; NotifyOfPropertyChange(() => IsMenuButtonChecked); } }

        /// <summary>
        /// Setting the record through the property announces the change. The record's UserName goes
        /// through EncryptionHelper.Decrypt only here, so later changes to the record do not reach
        /// UserName or Status.
        /// </summary>
        public GovernanceJobView(ScheduleJobView scheduleJobView)
        {
            ScheduledJobView = scheduleJobView;
            UserName = EncryptionHelper.Decrypt(scheduleJobView.UserName);
            Status = GetStatus(scheduleJobView.Status);
        }
        /// <summary>
        /// Only Running and NeverRun get their own label. Every other status, including the error
        /// and expired-token states and any unlisted value, shows as Ready.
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
        /// Returns MinValue when there is no job, the job has never run, or the interval kind is
        /// unknown. It also returns MinValue when a Daily, Weekly or Monthly configuration
        /// deserializes to null.
        /// </summary>
        DateTime GetNextRunTime()
        {
            if (scheduledJobView != null)
            {
                // Copying these here keeps LastRun and EndsOn in step with the job record whenever
                // NextRunTime is read. EndsOn is kept in local time.
                LastRun = scheduledJobView.LastRan;
                EndsOn = scheduledJobView.EndsOn.ToLocalTime();
                // A job that has never run reports no next run, and its interval configuration is
                // never parsed.
                if (ScheduledJobView.Status == ScheduledJobStatus.NeverRun) return DateTime.MinValue;

                switch (scheduledJobView.ScheduleInterval)
                {
                    case GovernanceScheduleInterval.Hourly:
                        var hour = JsonConvert.DeserializeObject<Hourly>(scheduledJobView.IntervalConfiguration);
                        // In Hours mode, a last run within Hours + 1 hours of now, in either
                        // direction, gives LastRan plus Hours. For Hours = 3 and a last run 2
                        // hours ago, 2 < 4, so the result is one hour from now.
                        if (hour.Interval == GovernanceInterval.Hours)
                        {
                            if (Math.Abs((scheduledJobView.LastRan - DateTime.UtcNow).TotalHours) < hour.Hours + 1)
                                return scheduledJobView.LastRan.AddHours(hour.Hours);
                            // Otherwise a start time still in the future is used. Failing that,
                            // the job is shown as due two minutes from now.
                            if ((scheduledJobView.StartsFrom - DateTime.UtcNow).TotalHours > 0) return scheduledJobView.StartsFrom.ToLocalTime();
                            return DateTime.UtcNow.AddMinutes(2);
                        }
                        else
                        {
                            // In this mode Hours counts days. Time is a UTC time of day converted
                            // to local, and currentTime is that local time on the start date.
                            var startsFrom = scheduledJobView.StartsFrom.ToLocalTime();
                            var Time = Helper.DateTimeHelper.ConvertUTCTimeToLocal(hour.Time);
                            var currentTime = new DateTime(startsFrom.Year, startsFrom.Month, startsFrom.Day, Time.Hours, Time.Minutes, Time.Seconds);
                            // With a recent last run, the next run is the last run's local date
                            // plus Hours days, at the local run time, converted to UTC. For Hours
                            // = 2, a last run on day 10 and a local run time of 08:00, the result
                            // is day 12 at 08:00 local.
                            if (Math.Abs((scheduledJobView.LastRan - DateTime.UtcNow).TotalDays) < hour.Hours + 1)
                            {
                                var nextRunDate = scheduledJobView.LastRan.ToLocalTime().Date.AddDays(hour.Hours).Date;
                                var localRunTime = Helper.DateTimeHelper.ConvertUTCTimeToLocal(hour.Time);
                                return new DateTime(nextRunDate.Year, nextRunDate.Month, nextRunDate.Day, localRunTime.Hours, localRunTime.Minutes, localRunTime.Seconds).ToUniversalTime();
                            }
                            else
                            {
                                // Without a recent run, a first run still ahead on the start date
                                // is used. Otherwise the run falls on today's local date plus
                                // Hours days, at the run time.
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
                            // currentTime is the first scheduled run, the start date at the
                            // configured time converted to local, and it is the answer while it is
                            // still ahead.
                            var currentTime = new DateTime(startsFrom.Year, startsFrom.Month, startsFrom.Day, Time.Hours, Time.Minutes, Time.Seconds);
                            if ((currentTime - DateTime.Now).TotalHours > 0) return currentTime.ToUniversalTime();
                            // A last run within two days gives LastRan plus one day. Otherwise the
                            // result is tomorrow's UTC date at the configured time as stored, with
                            // no conversion.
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
                            // The first run on the start date counts only while it is still ahead
                            // and falls on the configured weekday.
                            if ((currentTime - DateTime.Now).TotalHours > 0 && currentTime.DayOfWeek == Week.Day) return currentTime.ToUniversalTime();
                            // TimeSpan.Days counts whole days, so a last run less than eight full
                            // days away gives LastRan plus seven days.
                            if (Math.Abs((scheduledJobView.LastRan - DateTime.UtcNow).Days) < 8)
                            {
                                return scheduledJobView.LastRan.AddDays(7);
                            }
                            else
                            {
                                // Days until the configured weekday, with Sunday as 0. If today is
                                // Friday (5) and the target is Monday (1), 7 - 4 = 3. If today is
                                // Monday (1) and the target is Wednesday (3), the next line sets
                                // it to 2. The same weekday gives 7, which drops to 0 when the
                                // configured time has not yet passed in UTC.
                                var nextDayDifference = 7 - Math.Abs((int)Week.Day - (int)DateTime.UtcNow.DayOfWeek);
                                if ((int)Week.Day > (int)DateTime.UtcNow.DayOfWeek) nextDayDifference = Math.Abs((int)Week.Day - (int)DateTime.UtcNow.DayOfWeek);
                                if (nextDayDifference == 7 && Week.Time >= DateTime.UtcNow.TimeOfDay) nextDayDifference = 0;
                                var nextDate = DateTime.UtcNow.AddDays(nextDayDifference);
                                // The date comes from UtcNow and the time of day comes from
                                // Week.Time as stored.
                                return new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, Week.Time.Hours, Week.Time.Minutes, Week.Time.Seconds, Week.Time.Milliseconds);
                            }
                        }
                        return DateTime.MinValue;
                    case GovernanceScheduleInterval.Monthly:
                        var Month = JsonConvert.DeserializeObject<Monthly>(scheduledJobView.IntervalConfiguration);
                        if (Month == null) return DateTime.MinValue;
                        // SchduleDate supplies the day of month and the time of day for the
                        // monthly results below.
                        var scheduledTime = Month.SchduleDate;
                        var monthStartsFrom = scheduledJobView.StartsFrom.ToLocalTime();
                        var localTime = Helper.DateTimeHelper.ConvertUTCTimeToLocal(Month.Time);
                        // The first-run candidate is the start date at SchduleDate's time. It is
                        // accepted only while still ahead and only when its day equals
                        // SchduleDate's day in local time.
                        var monthCurrentTime = new DateTime(monthStartsFrom.Year, monthStartsFrom.Month, monthStartsFrom.Day, scheduledTime.Hour, scheduledTime.Minute, scheduledTime.Second);
                        var nextMonthDate = DateTime.MinValue;
                        if ((monthCurrentTime - DateTime.Now).TotalHours > 0 && monthCurrentTime.Day == Month.SchduleDate.ToLocalTime().Day)
                            return monthCurrentTime.ToUniversalTime();

                        // This month is used when the current UTC month has the scheduled day and
                        // that day is later than today, or is today with its time not yet past.
                        // For example, day 31 in a 30-day month falls through.
                        if (Month != null && Month.SchduleDate.Day <= DateTime.DaysInMonth(DateTime.UtcNow.Year, DateTime.UtcNow.Month) && (Month.SchduleDate.Day > DateTime.UtcNow.Day || (Month.SchduleDate.Day == DateTime.UtcNow.Day && scheduledTime.TimeOfDay >= DateTime.UtcNow.TimeOfDay)))
                            return new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, scheduledTime.Day, scheduledTime.Hour, scheduledTime.Minute, scheduledTime.Second);

                        // In January, a scheduled day of 29 to 31 may not fit a short February.
                        // Day 29 fits only in a leap year; otherwise the run skips two months
                        // ahead.
                        if (DateTime.UtcNow.Month == 1 && scheduledTime.Day > 28)
                        {
                            if (scheduledTime.Day == 29 && DateTime.DaysInMonth(DateTime.UtcNow.Year, 2) == 29)
                            {
                                nextMonthDate = DateTime.UtcNow.AddMonths(1);
                                return new DateTime(nextMonthDate.Year, nextMonthDate.Month, scheduledTime.Day, scheduledTime.Hour, scheduledTime.Minute, scheduledTime.Second);
                            }
                            else
                            {
                                nextMonthDate = DateTime.UtcNow.AddMonths(2);
                                return new DateTime(nextMonthDate.Year, nextMonthDate.Month, scheduledTime.Day, scheduledTime.Hour, scheduledTime.Minute, scheduledTime.Second);
                            }
                        }
                        else if (scheduledTime.Day == 31)
                        {
                            // The listed months have 31 days, so day 31 goes to next month when
                            // next month is one of them, and otherwise two months ahead. From
                            // March, April has 30 days, so the run is on day 31 of May.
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
                            // Any other day runs on the same day next month. For example, day 15
                            // seen in June gives day 15 of July.
                            nextMonthDate = DateTime.UtcNow.AddMonths(1);
                            return new DateTime(nextMonthDate.Year, nextMonthDate.Month, scheduledTime.Day, scheduledTime.Hour, scheduledTime.Minute, scheduledTime.Second);
                        }
                    default:
                        return DateTime.MinValue;
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// True when the job's MachineId does not match DeviceHelper.MachineId under
        /// EqualInvariant.
        /// </summary>
        public bool IsSameMachineId { get { return !DeviceHelper.MachineId.EqualInvariant(ScheduledJobView.MachineId); } }
    }
}
