namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Answers given in advance to the questions a migration would ask (what to do with existing objects).
    /// </summary>
    public class SilentModeActionBehaviour
    {
        public ItemExistsCopyBehaviour ItemExisitsCopyBehaviour { get; set; }
        public SiteObjectExistsBehaviour SiteObjectExistsBehaviour { get; set; }
        /// <summary>Whether a warning (or an error) lets the migration go on or stops it.</summary>
        public WarningBehaviour WarningBehaviour { get; set; }
        public ErrorBehaviour ErrorBehaviour { get; set; }
    }
}
