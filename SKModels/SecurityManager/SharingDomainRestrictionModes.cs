namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>Whether external sharing is limited by domain: to the allowed domains, or away from the blocked ones.</summary>
    public enum SharingDomainRestrictionModes
    {
        None,
        AllowList,
        BlockList
    }
}
