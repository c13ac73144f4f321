namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// What to do with a site object (list, library) that already exists in the destination.
    /// </summary>
    public enum SiteObjectExistsBehaviour
    {
        Skip,
        /// <summary>The source object is merged into the existing one.</summary>
        MergeSourceWithDestination,
        MERGE = MergeSourceWithDestination
    }
}
