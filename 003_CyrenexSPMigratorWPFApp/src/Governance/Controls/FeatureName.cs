namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// Where a shared widget of the governance wizards leads: the connections list opened from the
    /// create-job wizard goes on to its job step (CreateJobScreen.CreateJob).
    /// </summary>
    public enum FeatureName
    {
        ConnectionFromJob = 2
    }
}
