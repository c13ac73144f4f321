namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>The web a popular document or page is in (DocumentAnalytics.Web).</summary>
    public class DocumentWeb
    {
        public string SiteUrl { get; set; }
        public string Title { get; set; }
        public string WebTitle { get; set; }
    }
}
