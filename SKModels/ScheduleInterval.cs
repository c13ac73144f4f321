namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// How often a scheduled job runs. None is a one-time job (at its date, or after its parent
    /// job); the screens name it Once, OneTime, Date, OnlyOnce, Immediately or RunNow, and name
    /// the repeating kinds Hour, Day, Week and Month as well: those are the same values.
    /// </summary>
    public enum ScheduleInterval
    {
        None,
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Custom,
        Once = None,
        OneTime = None,
        Date = None,
        OnlyOnce = None,
        Immediately = None,
        RunNow = None,
        Hour = Hourly,
        Day = Daily,
        Week = Weekly,
        Month = Monthly
    }
}
