namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// The entries of the shell's menu. The shell publishes the chosen one, and MenuConductor opens
    /// its home screen. AccessAnalyzer starts a separate program instead; DestinationTeam marks the
    /// Teams destination connection when connections are refreshed.
    /// </summary>
    public enum MigratorMenu
    {
        Migration,
        Reports,
        SchedulingMigration,
        DataUsage,
        Settings,
        SecurityManager,
        Notifications,
        SubscriptionMigration,
        Governance,
        Dashboard,
        AccessAnalyzer,
        DestinationTeam,
        CAMLQueryBuilder
    }
}
