namespace Cyrenex.SPMigrator.SKModels.MessageType
{
    /// <summary>
    /// Saved site template mappings of a source and target site pair (the mappings store keeps one
    /// under "sourceSiteUrl::targetSiteUrl").
    /// </summary>
    public class SiteTemplateMappingMessage
    {
        public SKSiteTemplateMappings SiteTemplateMapping { get; set; }
    }
}
