namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Both is its own value (2), not Source and Target combined as flags. Destination is the
    /// name the master job screen gives the target side.
    /// </summary>
    public enum ConnectionPosition
    {
        Source,
        Target,
        Both,
        Destination = Target
    }
}
