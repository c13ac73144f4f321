namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A content type of a destination list.
    /// </summary>
    public class SKContentType : SKContentTypeBase
    {
    }
}
