namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// The SharePoint group of the destination site that the people a Box item is shared with
    /// (through its collaborations and shared links) are added to; AllShareLinkUserSites gives each
    /// of them access on every site the links lead to (offered with an access-token sign-in only).
    /// </summary>
    public enum SPGroupType
    {
        Visitors,
        Members,
        Owners,
        AllShareLinkUserSites
    }
}
