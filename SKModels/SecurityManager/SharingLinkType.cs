namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>The kind of link a site offers first when something is shared (the SharePoint setting).</summary>
    public enum SharingLinkType
    {
        Uninitialized,
        /// <summary>Specific people.</summary>
        Direct,
        /// <summary>People in the organization.</summary>
        Internal,
        /// <summary>Anyone with the link.</summary>
        AnonymousAccess
    }
}
