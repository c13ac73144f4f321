namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>How often a data-collection job runs; the *_run names are the stored spellings of the same values.</summary>
    public enum GovernanceScheduleInterval
    {
        hourly_run,
        daily_run,
        weekly_run,
        monthly_run,
        Hourly = hourly_run,
        Daily = daily_run,
        Weekly = weekly_run,
        Monthly = monthly_run
    }
}
