namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>What a migration does when an item ends with an error.</summary>
    public enum ErrorBehaviour
    {
        /// <summary>Goes on with the next item.</summary>
        Ignore,
        /// <summary>Stops the migration.</summary>
        Stop,
        CONTINUE = Ignore,
        Cancel = Stop,
        // The import and export screens' other names.
        AbortMigration = Stop,
        CancelOperation = Stop,
        StopMigration = Stop,
        Terminate = Stop
    }
}
