namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>A site template (web template id and title) and the target template a source one is mapped to.</summary>
    public class TemplateInfo
    {
        public TemplateInfo()
        {
        }

        /// <summary>A copy of the template given.</summary>
        public TemplateInfo(TemplateInfo template)
        {
            TemplateId = template?.TemplateId;
            Title = template?.Title;
            MappedTemplate = template?.MappedTemplate;
        }

        /// <summary>The web template name, e.g. STS#0.</summary>
        public string TemplateId { get; set; }

        public string Title { get; set; }

        /// <summary>The target TemplateId a site of this template is created with.</summary>
        public string MappedTemplate { get; set; }
    }
}
