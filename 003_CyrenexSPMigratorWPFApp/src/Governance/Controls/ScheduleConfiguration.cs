/*
 * Holds one governance schedule as a bindable model: the interval kind, a start-to-end window, the
 * run date and a settings object per interval kind. Only the settings of SelectedInterval are
 * persisted, as the JSON string IntervalConfiguration, because the four settings properties are
 * excluded from JSON. GetIntervalConfiguration converts the selected settings' times from local to
 * UTC and serializes them; FillIntervalConfiguration and FillScheduledConfiguration read them back
 * and convert to local time. GetDateCalculatedName turns the selected settings into a readable
 * summary line. The StartFrom and EndsOn setters keep the end from falling before the start.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.WPF.App.Common;
using Cyrenex.SPMigrator.WPF.App.Helper;
using System;
using System.Windows;
using ToastNotifications.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    public class ScheduleConfiguration : PropertyChangedBase
    {
        private DateTime scheduledDate;

        public DateTime ScheduledDate
        {
            get { return scheduledDate; }
            set { scheduledDate = value; NotifyOfPropertyChange(() => ScheduledDate); }
        }
        private GovernanceScheduleInterval selectedInterval;

        public GovernanceScheduleInterval SelectedInterval
        {
            get { return selectedInterval; }
            set { selectedInterval = value; NotifyOfPropertyChange(() => SelectedInterval); }
        }
        private DateTime startFrom;

        public DateTime StartFrom
        {
            get { return startFrom; }
            set
            {
                startFrom = value;
                // startFrom is stored first so the EndsOn setter's check passes; if StartFrom
                // moves to the 15th while EndsOn is the 10th, EndsOn also becomes the 15th.
                // MinValue means EndsOn was never set, as during construction.
                if (value > EndsOn && EndsOn != DateTime.MinValue)
                    EndsOn = value;
                NotifyOfPropertyChange(() => StartFrom);
            }
        }

        /// <summary>
        /// Set once in the constructor to the day after StartFrom; the StartFrom setter does not
        /// refresh it.
        /// </summary>
        public DateTime MinEndByDate { get; set; }
        private DateTime endsOn;

        public DateTime EndsOn
        {
            get { return endsOn; }
            set
            {
                // Values earlier than StartFrom are ignored without notice, so the previous end
                // date stays.
                if (value >= StartFrom)
                {
                    endsOn = value;
                    NotifyOfPropertyChange(() => EndsOn);
                }

            }
        }

        public DateTime DatePickerMinDate { get; set; }

        private Daily daily;

        /// <summary>
        /// Not serialized directly; its content travels in IntervalConfiguration when daily is
        /// selected.
        /// </summary>
        [JsonIgnore]
        public Daily Daily
        {
            get { return daily; }
            set { daily = value; NotifyOfPropertyChange(() => Daily); }
        }
        private Weekly weekly;

        [JsonIgnore]
        public Weekly Weekly
        {
            get { return weekly; }
            set { weekly = value; NotifyOfPropertyChange(() => Weekly); }
        }
        private Monthly monthly;
        [JsonIgnore]
        public Monthly Monthly
        {
            get { return monthly; }
            set { monthly = value; NotifyOfPropertyChange(() => Monthly); }
        }
        private Hourly hourly;
        [JsonIgnore]
        public Hourly Hourly
        {
            get { return hourly; }
            set { hourly = value; NotifyOfPropertyChange(() => Hourly); }
        }

        /// <summary>
        /// JSON of the settings object for SelectedInterval, with times in UTC as written by
        /// GetIntervalConfiguration.
        /// </summary>
        public string IntervalConfiguration { get; set; }

        public ScheduleConfiguration()
        {
            // StartFrom goes first so the EndsOn assignment passes its not-before-start check.
            StartFrom = DateTime.Now.Date;
            EndsOn = DateTime.Now.AddYears(1).Date;
            MinEndByDate = StartFrom.AddDays(1).Date;
            ScheduledDate = DateTime.Now;
            DatePickerMinDate = DateTime.Now;
            // Each settings object starts two minutes from now, the weekly one on today's weekday,
            // and daily is the default interval.
            Daily = new Daily { Time = DateTime.Now.AddMinutes(2).TimeOfDay };
            Weekly = new Weekly { Time = DateTime.Now.AddMinutes(2).TimeOfDay, Day = DateTime.Now.DayOfWeek };
            Monthly = new Monthly { Time = DateTime.Now.AddMinutes(2).TimeOfDay, SchduleDate = DateTime.Now.AddMinutes(2) };
            Hourly = new Hourly { Time = DateTime.Now.AddMinutes(2).TimeOfDay };
            SelectedInterval = GovernanceScheduleInterval.daily_run;
        }

        public string GetDateCalculatedName(int customNumber)
        {
            DateTime dateTime;
            switch (SelectedInterval)
            {
                case GovernanceScheduleInterval.daily_run:
                    // Today's date only carries the time of day so it can be formatted on a
                    // 12-hour clock with AM/PM, such as 02:30 PM.
                    dateTime = DateTime.Today.Add(Daily.Time);
                    return string.Format("Run on every day at {0:hh:mm tt}", dateTime);
                case GovernanceScheduleInterval.monthly_run:
                    int day = monthly.SchduleDate.Day;
                    // Ordinal suffix: 1, 21 and 31 give st, 2 and 22 give nd, 3 and 23 give rd,
                    // while 11, 12, 13 and all other days give th.
                    string n = (day % 10 == 1 && day != 11) ? "st" :
                        (day % 10 == 2 && day != 12) ? "nd" :
                        (day % 10 == 3 && day != 13) ? "rd" : "th";
                    return string.Format("Run on {0}{1} of every month at {2:hh:mm tt}", day, n, Monthly.SchduleDate);
                case GovernanceScheduleInterval.weekly_run:
                    dateTime = DateTime.Today.Add(Weekly.Time);
                    return string.Format("Run on every {0} at {1:hh:mm tt}", Weekly.Day, dateTime);
                case GovernanceScheduleInterval.hourly_run:
                    // Writes customNumber into Hourly.Hours as a side effect; with 3 and an hour
                    // interval the result is "Run on every 3 hours ", otherwise GetCustomDayFormat
                    // supplies the day wording.
                    Hourly.Hours = customNumber;
                    return string.Format("Run on every {0} {1} ", Hourly.Hours, Hourly.Interval == GovernanceInterval.hour ? Hourly.Hours == 1 ? "hour" : "hours" : GetCustomDayFormat());
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds the day-based tail of the hourly summary, singular only when Hours is 1, for
        /// example "1 day at 09:00 AM".
        /// </summary>
        public string GetCustomDayFormat()
        {
            DateTime dateTime = DateTime.Today.Add(Hourly.Time);
            return string.Format("{0} at {1:hh:mm tt}", Hourly.Hours == 1 ? "day" : "days", dateTime);
        }

        public void FillScheduledConfiguration(ScheduleJobView job)
        {
            SelectedInterval = job.ScheduleInterval;
            IntervalConfiguration = job.IntervalConfiguration;
            // Job dates are converted to local time; StartFrom is set before EndsOn, so an end
            // earlier than the new start is dropped by the EndsOn setter.
            ScheduledDate = job.ScheduledDate.ToLocalTime();
            StartFrom = job.StartsFrom.ToLocalTime();
            EndsOn = job.EndsOn.ToLocalTime();

            // Must run after SelectedInterval and IntervalConfiguration are set, because it reads
            // both.
            FillIntervalConfiguration();
        }

        public void FillIntervalConfiguration()
        {
            switch (SelectedInterval)
            {
                case GovernanceScheduleInterval.daily_run:
                    // JSON text that deserializes to null gives a fresh default object instead.
                    Daily = JsonConvert.DeserializeObject<Daily>(IntervalConfiguration) ?? new Daily();
                    Daily.Time = DateTimeHelper.ConvertUTCTimeToLocal(Daily.Time);
                    break;
                case GovernanceScheduleInterval.monthly_run:
                    Monthly = JsonConvert.DeserializeObject<Monthly>(IntervalConfiguration) ?? new Monthly();
                    Monthly.Time = DateTimeHelper.ConvertUTCTimeToLocal(Monthly.Time);
                    // Monthly also carries a full date, converted separately from its time of day.
                    Monthly.SchduleDate = Monthly.SchduleDate.ToLocalTime();
                    break;
                case GovernanceScheduleInterval.weekly_run:
                    Weekly = JsonConvert.DeserializeObject<Weekly>(IntervalConfiguration) ?? new Weekly();
                    Weekly.Time = DateTimeHelper.ConvertUTCTimeToLocal(Weekly.Time);
                    break;
                case GovernanceScheduleInterval.hourly_run:
                    Hourly = JsonConvert.DeserializeObject<Hourly>(IntervalConfiguration) ?? new Hourly();
                    Hourly.Time = DateTimeHelper.ConvertUTCTimeToLocal(Hourly.Time);
                    break;
            }
        }

        public string GetIntervalConfiguration(int customNumber)
        {
            switch (SelectedInterval)
            {
                case GovernanceScheduleInterval.daily_run:
                    // Converts the live settings object in place, so after this call it holds UTC
                    // time; StartFrom is passed along to the conversion.
                    Daily.Time = DateTimeHelper.ConvertLocalTimeToUTC(Daily.Time, StartFrom);
                    return IntervalConfiguration = JsonConvert.SerializeObject(Daily);
                case GovernanceScheduleInterval.monthly_run:
                    Monthly.Time = DateTimeHelper.ConvertLocalTimeToUTC(Monthly.Time, StartFrom);
                    Monthly.SchduleDate = Monthly.SchduleDate.ToUniversalTime();
                    return IntervalConfiguration = JsonConvert.SerializeObject(Monthly);
                case GovernanceScheduleInterval.weekly_run:
                    Weekly.Time = DateTimeHelper.ConvertLocalTimeToUTC(Weekly.Time, StartFrom);
                    return IntervalConfiguration = JsonConvert.SerializeObject(Weekly);
                case GovernanceScheduleInterval.hourly_run:
                    Hourly.Hours = customNumber;
                    // A count of 0 defaults to 2 for hour intervals and to 1 for day intervals.
                    if (Hourly.Hours == 0)
                        Hourly.Hours = Hourly.Interval == GovernanceInterval.hour ? 2 : 1;
                    Hourly.Time = DateTimeHelper.ConvertLocalTimeToUTC(Hourly.Time, StartFrom);
                    return IntervalConfiguration = JsonConvert.SerializeObject(Hourly);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Restores from a serialized ScheduleConfiguration. Null data or a JSON null leaves this
        /// instance unchanged. The interval object is rebuilt from data's IntervalConfiguration.
        /// </summary>
        public void DeserializeObject(string data)
        {
            if (data != null)
            {
                ScheduleConfiguration scheduleConfiguration = JsonConvert.DeserializeObject<ScheduleConfiguration>(data);
                if (scheduleConfiguration != null)
                {
                    SelectedInterval = scheduleConfiguration.SelectedInterval;
                    IntervalConfiguration = scheduleConfiguration.IntervalConfiguration;
                    // Runs after SelectedInterval and IntervalConfiguration are copied since it
                    // reads both; the dates copied after it are not converted to local time,
                    // unlike in FillScheduledConfiguration.
                    FillIntervalConfiguration();
                    ScheduledDate = scheduleConfiguration.ScheduledDate;
                    // StartFrom is restored before EndsOn so the end is checked against the
                    // restored start.
                    StartFrom = scheduleConfiguration.StartFrom;
                    EndsOn = scheduleConfiguration.EndsOn;
                }
            }
        }
    }
}
