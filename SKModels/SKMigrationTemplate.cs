namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Settings of a site-object migration.
    /// </summary>
    public class SKMigrationTemplate
    {
        public ListCopyOption ListCopyOption { get; set; }
        public SilentModeActionBehaviour SilentModeActionBehaviour { get; set; }
    }
}
