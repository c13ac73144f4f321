namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>What a migration does when an item ends with a warning.</summary>
    public enum WarningBehaviour
    {
        /// <summary>Goes on with the next item.</summary>
        Ignore,
        /// <summary>Stops the migration.</summary>
        Stop,
        CONTINUE = Ignore,
        Cancel = Stop
    }
}
