namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Both is its own value (2), not Source and Target combined as flags.
    /// </summary>
    public enum ConnectionPosition
    {
        Source,
        Target,
        Both
    }
}
