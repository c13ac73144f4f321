namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>What a content node holds: its MIME type and size.</summary>
    public class ContentInfo
    {
        public string MimeType { get; set; }
        public long SizeInBytes { get; set; }
    }
}
