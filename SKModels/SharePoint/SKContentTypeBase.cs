namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A SharePoint content type: its id and name.
    /// </summary>
    public class SKContentTypeBase
    {
        public SKContentTypeId Id { get; set; }
        public string Name { get; set; }
    }
}
