/*
 * Extension methods that convert DateTime values and times of day between local time and UTC.
 */
using System;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static class DateTimeHelper
    {
        public static DateTime ConvertToUTC(this DateTime dateTime)
        {
            return dateTime.ToUniversalTime();
        }
        public static DateTime ConvertToLocalTime(this DateTime dateTime)
        {
            return dateTime.ToLocalTime();
        }
        /// <summary>
        /// The time is placed on the date of startfrom so that the daylight-saving offset of that
        /// date applies. Milliseconds are dropped, and the new value has Unspecified kind, which
        /// ToUniversalTime treats as local.
        /// </summary>
        public static TimeSpan ConvertLocalTimeToUTC(this TimeSpan time, DateTime startfrom)
        {
            DateTime dt = new DateTime(startfrom.Year, startfrom.Month, startfrom.Day, time.Hours, time.Minutes, time.Seconds);
            DateTime utcTime = dt.ToUniversalTime();
            return utcTime.TimeOfDay;
        }

        public static TimeSpan ConvertUTCTimeToLocal(this TimeSpan time)
        {
            // The UTC time of day is anchored to today's UTC date, so the offset used is the one
            // in effect today.
            return DateTime.UtcNow.Date.Add(time).ToLocalTime().TimeOfDay;

        }
    }
}
