namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>An entry of the field mapping's content type filter: "All", or an aspect whose properties it shows.</summary>
    public class ContentType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Aspect Aspect { get; set; }
    }
}
