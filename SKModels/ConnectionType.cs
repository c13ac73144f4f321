namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>What a new connection is asked for: a SharePoint site, a Microsoft 365 (Graph) account or an Alfresco repository.</summary>
    public enum ConnectionType
    {
        SharePointClient,
        Microsoft,
        MSGraph,
        Alfresco
    }
}
