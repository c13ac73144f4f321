namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>An attachment of a list item.</summary>
    public class SKAttachment
    {
        public int ItemId { get; set; }
        public string Name { get; set; }
        /// <summary>The attachment's server-relative URL.</summary>
        public string Url { get; set; }
    }
}
