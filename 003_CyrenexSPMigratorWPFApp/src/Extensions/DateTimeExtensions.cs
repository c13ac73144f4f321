namespace Cyrenex.SPMigrator.WPF.App.Extensions
{
    #region NameSpaces

    using System;
    using System.Globalization;

    #endregion NameSpaces

    /// <summary>
    /// Use to write extensions for DateTime structure
    /// </summary>
    public static class DateTimeExtensions
    {
        #region Methods

        /// <summary>
        /// Checks whether the given date month day are equal to the current date
        /// </summary>
        /// <param name="date">Input date</param>
        /// <returns>True, if the input date equals current date</returns>
        public static bool IsDateEqual(this DateTime date)
        {
            // Only the calendar date is compared, so any time of day matches. Kind is not
            // converted, so a UTC value is compared as is against local today.
            return date.Day == DateTime.Today.Day
                && date.Month == DateTime.Today.Month
                && date.Year == DateTime.Today.Year;
        }

        /// <summary>
        /// Get DateTime By Add Days input value
        /// </summary>
        /// <param name="noOfDays">No Of Days</param>
        /// <returns>DateTime By Add Days input value</returns>
        public static DateTime GetDateTimeByAddDays(int noOfDays)
        {
            // Counts from local midnight, so the result has no time part. Negative values give
            // past dates, for example -7 gives midnight a week ago.
            return DateTime.Today.AddDays(noOfDays);
        }

        /// <summary>
        /// Parse DateTime based on locale
        /// </summary>
        /// <param name="dateTime">Input DateTime</param>
        /// <param name="locale">Locale</param>
        /// <returns>DateTime/Min value</returns>
        public static DateTime ParseDateTime(string dateTime, int locale)
        {
            // default(DateTime) is DateTime.MinValue. It is returned for null, empty, unparsable
            // or failing input, so callers must check for it.
            DateTime date = default(DateTime);
            try
            {
                if (string.IsNullOrEmpty(dateTime))
                {
                    return date;
                }

                // Locale 0 skips the culture-specific attempt and uses only the current-culture
                // parse below.
                if (locale != 0)
                {
                    // An unknown locale number throws here and ends in MinValue. Passing false
                    // ignores the user's own regional overrides.
                    var culture = new CultureInfo(locale, false);
                    var dateTimeFormat = culture.DateTimeFormat;

                    if (DateTime.TryParse(dateTime, dateTimeFormat, DateTimeStyles.None, out var parsedDateTime))
                    {
                        return parsedDateTime;
                    }
                }

                // Also reached when the locale-specific parse fails.
                if (DateTime.TryParse(dateTime, out var parsedTime))
                {
                    return parsedTime;
                }

                return date;
            }
            catch
            {
            }

            return date;
        }

        #endregion Methods
    }
}
