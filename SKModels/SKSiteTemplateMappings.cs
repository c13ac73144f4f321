using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>The site templates of source and target, each source template naming the target template it is created from (MappedTemplate).</summary>
    public class SKSiteTemplateMappings
    {
        public List<TemplateInfo> SourceAvailableTemplates { get; set; } = new List<TemplateInfo>();

        public List<TemplateInfo> TargetAvailableTemplates { get; set; } = new List<TemplateInfo>();

        public string SourceUrl { get; set; }

        public string TargetUrl { get; set; }
    }
}
