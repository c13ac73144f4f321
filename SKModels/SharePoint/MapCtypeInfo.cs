namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// The content type chosen for a migrated item: the mapping found and the id to set.
    /// </summary>
    public class MapCtypeInfo
    {
        public SKContentType DefaultDestCtype { get; set; }
        public SKContentTypeBase MapSrcCtype { get; set; }
        public SKContentTypeBase MapDestCtype { get; set; }
        public string FinalDestCtypeIdToSet { get; set; }
    }
}
