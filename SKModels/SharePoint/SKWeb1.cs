namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A site (web) reachable through a connection.
    /// </summary>
    public class SKWeb1
    {
    }
}
