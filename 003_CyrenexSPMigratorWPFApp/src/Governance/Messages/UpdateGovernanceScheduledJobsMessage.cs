namespace Cyrenex.SPMigrator.WPF.App.Governance.Messages
{
    /// <summary>
    /// Tells the governance scheduler (GovernanceScheduledHomeViewModel) that data-collection jobs were
    /// created or changed, so it reads the scheduled jobs from the store again.
    /// </summary>
    public class UpdateGovernanceScheduledJobsMessage
    {
    }
}
