namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// Identifier of a content type (its hexadecimal string, e.g. "0x0101").
    /// </summary>
    public class SKContentTypeId
    {
        public string Value { get; set; }
    }
}
