namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>A list or library a scheduled Teams to Teams job reads from or writes to (as a Resource names it).</summary>
    public class ListAdditionalInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string SiteUrl { get; set; }
        public string Url { get; set; }
    }
}
