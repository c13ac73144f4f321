namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>What a migration does when an item ends with a warning.</summary>
    public enum WarningBehaviour
    {
        /// <summary>Goes on with the next item.</summary>
        Ignore,
        /// <summary>Stops the migration.</summary>
        Stop,
        // The import screens' choice to finish the items already started, then stop
        CompleteSession,
        CONTINUE = Ignore,
        Cancel = Stop,
        // The import and export screens' other names.
        AbortMigration = Stop,
        CancelOperation = Stop,
        StopMigration = Stop,
        Terminate = Stop
    }
}
