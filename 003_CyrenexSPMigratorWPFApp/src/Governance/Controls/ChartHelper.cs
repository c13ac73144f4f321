/*
 * Turns lists of ActivityData into chart series for doughnut, stacked column, column and line
 * charts. Each generator first takes the largest Count over all entries with
 * GetMaxActivityDataCount. The column and line generators divide every plotted value by the power
 * of ten that brings that maximum below 10, and return that exponent as MaxY so the caller can
 * label the axis. Collections and series are created through the application dispatcher, so the
 * generators can run off the UI thread while chart objects are built on it. Date-based charts get
 * one slot per day from a start date to now, using GetDateRange.
 */
using NormeZo.ChartControls;
using NormeZo.ChartControls.Helpers;
using Cyrenex.SPMigrator.SKModels.Governance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Graph Helper class
    /// </summary>
    public static class ChartHelper
    {
        /// <summary>
        /// Power of ten removed by the last GetTrimmedValue call. Generations running at the same
        /// time overwrite each other's value, so generators compute their own MaxY.
        /// </summary>
        public static int MaxLimitY = 0;

        /// <summary>
        /// Counts how many times maxValue can be divided by 10 before it drops below 10, which is
        /// the exponent of its leading digit. For 4,500 the steps are 450, 45 and 4.5, giving 3. A
        /// value under 10, zero or negative gives 0. The generators return this as MaxY, matching
        /// the divisions GetTrimmedValue applies to each point.
        /// </summary>
        private static int GetMaxLimitExponent(decimal maxValue)
        {
            int exponent = 0;
            while (maxValue >= 10)
            {
                exponent++;
                maxValue = maxValue / 10;
            }
            return exponent;
        }
        /// <summary>
        /// To Find the Max Activity Count
        /// </summary>
        /// <param name="activityData"></param>
        /// <returns></returns>
        public static decimal GetMaxActivityDataCount(List<ActivityData> activityData)
        {
            // Starts at 0, so the result is 0 for an empty list, for entries whose Activities are
            // all empty, or when no Count is above 0; most generators treat 0 as nothing to draw.
            decimal maximunValue = default;
            foreach (var userData in activityData)
            {
                // Entries without activities are skipped, so Max is only called on a non-empty
                // list.
                if (userData.Activities.Count > 0)
                {
                    var maxActivityDataCount = userData.Activities.Max(s => s.Count);
                    if (maxActivityDataCount > maximunValue)
                    {
                        maximunValue = maxActivityDataCount;
                    }
                }
            }
            return maximunValue;
        }

        /// <summary>
        /// To Trim the value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="maxValue"></param>
        /// <returns></returns>
        public static decimal GetTrimmedValue(decimal value, decimal maxValue)
        {
            // A zero value returns at once and leaves MaxLimitY as the previous call set it.
            if (value == 0) return value;
            // Reset before counting, so MaxLimitY ends up holding only this call's exponent.
            MaxLimitY = 0;
            decimal trimmedValue = Convert.ToDecimal(value);
            // Value and maxValue are divided together, so value is scaled by the power of ten that
            // brings maxValue under 10: value 1,234 with maxValue 4,500 becomes 1.234 and
            // MaxLimitY becomes 3. A maxValue below 10 leaves value unchanged.
            while (maxValue >= 10)
            {
                MaxLimitY++;
                trimmedValue = trimmedValue / 10;
                maxValue = maxValue / 10;
            }
            return trimmedValue;
        }

        /// <summary>
        /// To Generated Doughut Graph
        /// </summary>
        /// <param name="activities"></param>
        /// <returns></returns>
        public static async Task<(SeriesCollection Series, double MaxY)> GenerateDoughnutGraph(List<ActivityData> activities)
        {
            // Returns (null, 0) when no count is above zero. Slices take the raw counts without
            // trimming, and MaxY is always 0.
            if (ChartHelper.GetMaxActivityDataCount(activities) > 0)
            {
                SeriesCollection series = new SeriesCollection();
                foreach (var activity in activities)
                {
                    // Every activity of every entry becomes its own slice, so entries are
                    // flattened rather than grouped. A slice is titled by its Name, or by its
                    // ActivityDate when Name is null.
                    foreach (var topSite in activity.Activities)
                    {
                        // Awaiting the dispatcher operation makes each Add finish on the UI thread
                        // before the next slice is queued, so slices keep their input order.
                        await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            series.Add(new PieSeries
                            {
                                Title = topSite.Name ?? topSite.ActivityDate.ToString(),
                                Values = new ChartValues<ObservableValue>
                        {
                            new ObservableValue((decimal)topSite.Count)
                        },
                                DataLabels = true,
                            });
                        }));
                    }
                }
                return (series, 0);
            }
            else
            {
                return (null, 0);
            }
        }

        /// <summary>
        /// To Generate Stacked Chart
        /// </summary>
        /// <param name="activityData"></param>
        /// <returns></returns>
        public static async Task<(SeriesCollection Series, double MaxY)> GeneratStackChart(List<ActivityData> activityData)
        {
            var stackMaxValue = ChartHelper.GetMaxActivityDataCount(activityData);
            if (stackMaxValue > 0)
            {
                SeriesCollection series = null;
                // The collection is created on the dispatcher and starts with an empty-titled
                // StackedColumnSeries ahead of the data series; awaiting the operation makes sure
                // series is assigned before the loop adds to it.
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    series = new SeriesCollection
                    {
                        new StackedColumnSeries { Title = string.Empty }
                    };
                }));
                // One stacked series per entry, all on the first Y axis, including an empty series
                // for an entry without activities. Each point is divided by the power of ten of
                // the overall maximum, the same exponent returned as MaxY.
                foreach (var activity in activityData)
                {
                    // Select is deferred, so trimming runs inside the dispatcher callback when
                    // ChartValues enumerates it.
                    var values = activity.Activities.Select(s => new ObservableValue { Value = GetTrimmedValue(s.Count, stackMaxValue) });
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        series.Add(new StackedColumnSeries
                        {
                            Title = activity.Name,
                            Values = new ChartValues<ObservableValue>(values),
                            ScalesYAt = 0,
                        });
                    }));
                }
                return (series, GetMaxLimitExponent(stackMaxValue));
            }
            else
            {
                return (null, 0);
            }
        }

        /// <summary>
        /// To Generate Bar Chart
        /// </summary>
        /// <param name="activityData"></param>
        /// <returns></returns>
        public static async Task<(SeriesCollection Series, double MaxY)> GeneratSeriesBarChart(List<ActivityData> activityData,
            bool isDateFormatGraph = false, DateTime startDateTime = default)
        {
            var maxValue = ChartHelper.GetMaxActivityDataCount(activityData);
            if (maxValue > 0)
            {
                SeriesCollection series = null;
                // Wait blocks the calling thread until the dispatcher has run the action, so
                // series is set before the loop below adds to it.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    series = new SeriesCollection
                    {
                        new StackedColumnSeries { Title = string.Empty }
                    };
                })).Wait();
                foreach (var activity in activityData)
                {
                    ChartValues<decimal> valueCount = new ChartValues<decimal>();
                    // Entries without activities get no series at all.
                    if (activity.Activities.Count > 0)
                    {
                        // Without dates, points follow the order of Activities; with dates, there
                        // is one point per day from startDateTime through now, so all series line
                        // up on the same day axis.
                        if (!isDateFormatGraph)
                        {
                            foreach (var userActivity in activity.Activities)
                            {
                                valueCount.Add(GetTrimmedValue(userActivity.Count, maxValue));
                            }
                        }
                        else
                        {

                            foreach (var dateTime in GetDateRange(startDateTime, DateTime.Now))
                            {
                                // Days match on calendar date only: the first activity for a day
                                // is used and a day with none plots 0. A start of
                                // DateTime.Today.AddDays(-3) gives four points.
                                var siteActivity = activity.Activities.FirstOrDefault(s => s.ActivityDate.Date == dateTime.Date);
                                if (siteActivity != null)
                                {
                                    valueCount.Add(GetTrimmedValue(siteActivity.Count, maxValue));
                                }
                                else
                                {
                                    valueCount.Add(0);
                                }
                            }
                        }
                        await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            series.Add(new ColumnSeries
                            {
                                Title = activity.Name,
                                Values = new ChartValues<decimal>(valueCount),
                            });
                        }));
                    }
                }
                // MaxY is the exponent of the overall maximum, for example 3 for 4,500, which
                // tells the caller every bar was divided by 1,000.
                return (series, GetMaxLimitExponent(maxValue));
            }
            else
            {
                return (null, 0);
            }
        }

        /// <summary>
        /// Generate Line Series Graph
        /// </summary>
        /// <param name="activities"></param>
        /// <returns></returns>
        public static async Task<(SeriesCollection Series, double MaxY)> GenerateLineSeriesGraph(
            List<ActivityData> activities, bool isDateFormatGraph = false,
            DateTime startDateTime = default, bool isY2Axis = false)
        {
            SeriesCollection series = null;
            var maxValue = ChartHelper.GetMaxActivityDataCount(activities);
            // Unlike the other generators, there is no zero check here, so a collection is
            // returned even without activity. MaxY is then 0.
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                series = new SeriesCollection
                {
                    new StackedColumnSeries { Title = string.Empty }
                };
            })).Task;
            // When maxValue is 0 or less, GetTrimmedValue divides nothing, so counts plot as they
            // are.
            foreach (var activity in activities)
            {
                ChartValues<decimal> valueCount = new ChartValues<decimal>();
                if (activity.Activities.Count > 0)
                {
                    if (!isDateFormatGraph)
                    {
                        foreach (var userActivity in activity.Activities)
                        {
                            valueCount.Add(GetTrimmedValue(userActivity.Count, maxValue));
                        }
                    }
                    else
                    {
                        foreach (var dateTime in GetDateRange(startDateTime, DateTime.Now))
                        {
                            var siteActivity = activity.Activities.FirstOrDefault(s => s.ActivityDate.Date == dateTime.Date);
                            if (siteActivity != null)
                            {
                                valueCount.Add(GetTrimmedValue(siteActivity.Count, maxValue));
                            }
                            else
                            {
                                valueCount.Add(0);
                            }
                        }
                    }
                    // isY2Axis puts the line on the second Y axis (index 1) instead of the first;
                    // LineSmoothness 0 draws straight segments and the transparent Fill leaves the
                    // area under the line unpainted.
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        series.Add(new LineSeries
                        {
                            Title = activity.Name,
                            Values = new ChartValues<decimal>(valueCount),
                            LineSmoothness = 0,
                            Fill = Brushes.Transparent,
                            ScalesYAt = isY2Axis ? 1 : 0
                        });
                    }));
                }
            }
            return (series, GetMaxLimitExponent(maxValue));
        }

        /// <summary>
        /// To Get Dates Between 2 Date Range
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public static IEnumerable<DateTime> GetDateRange(DateTime startDate, DateTime endDate)
        {
            // Builds the list eagerly, one entry per day from startDate up to and including
            // endDate, each keeping startDate's time of day. A start later than the end gives an
            // empty list, and the last day is included only if its time of day is not past
            // endDate's.
            List<DateTime> dateTimeList = new List<DateTime>();
            for (DateTime dt = startDate; dt <= endDate; dt = dt.AddDays(1))
            {
                dateTimeList.Add(dt);
            }
            return dateTimeList;
        }
    }
}
