namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// State of one uploaded document version: its check-in comment, size and any error.
    /// </summary>
    public class SKDocumentInfo
    {
        public string CheckInComments { get; set; }
        public long FileSize { get; set; }
        public bool IsException { get; set; }
        public string Message { get; set; }
    }
}
