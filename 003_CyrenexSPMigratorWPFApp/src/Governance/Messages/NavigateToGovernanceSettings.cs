namespace Cyrenex.SPMigrator.WPF.App.Governance.Messages
{
    /// <summary>
    /// Asks the governance section to show its settings, where the data-collection jobs are managed
    /// (the job-created dialog's link publishes it).
    /// </summary>
    public class NavigateToGovernanceSettings
    {
    }
}
