namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// Date range a governance widget reads. Last_7_Days, LastSevenDays and Last7Days are one value.
    /// None (a custom range on the activity search) and CustomDateRange read the filter's own
    /// dates; DaysAgo/DaysAgoRange and the Access* values are the permission reports' periods.
    /// </summary>
    public enum DateFilter
    {
        Last7Days,
        Last30Days,
        None,
        AllTime,
        LastWeek,
        ThreeMonths,
        LastSixMonths,
        CustomDateRange,
        DaysAgo,
        DaysAgoRange,
        AccessAsOfToday,
        AccessSinceLast180Days,
        AccessSinceLast365Days,
        Last_7_Days = Last7Days,
        LastSevenDays = Last7Days
    }
}
