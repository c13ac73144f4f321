namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>The unit of an hourly schedule's custom interval: every N hours or every N days.</summary>
    public enum GovernanceInterval
    {
        hour,
        day,
        Hour = hour,
        Hours = hour,
        Day = day
    }
}
