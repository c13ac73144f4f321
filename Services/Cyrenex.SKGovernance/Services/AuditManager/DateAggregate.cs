namespace Cyrenex.SKGovernance.Services.AuditManager
{
    /// <summary>
    /// How an activity chart groups dates on its X axis; Auto lets the chart pick.
    /// </summary>
    public enum DateAggregate
    {
        Auto,
        Day,
        Week,
        Month,
        Year
    }
}
