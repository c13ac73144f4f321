namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// How an incremental migration picks what is new: items from the last number of days (Day), or items
    /// since a chosen start date (DateTime). The screens name the two modes in their own words; those names
    /// are aliases, kept last.
    /// </summary>
    public enum IncrementalCreatedDate
    {
        Day = 0,
        DateTime = 1,

        NoOfDays = Day,
        CreateFromToday = Day,
        Last = Day,
        CreatedDate = Day,
        ActualStartDate = DateTime,
        ByLastRun = DateTime,
        Custom = DateTime,
        ModifiedDate = DateTime,
        // The Slack settings step's names: from today (counting days back) or from a date picked.
        Today = Day,
        CustomDate = DateTime,
    }
}
