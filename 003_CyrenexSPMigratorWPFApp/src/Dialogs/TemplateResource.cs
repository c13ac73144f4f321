namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// One row of a site template mapping: a source web template and the target template sites of
    /// it are created with; saved as SKModels.TemplateInfo (AutoMapper maps the two).
    /// </summary>
    public class TemplateResource
    {
        public string TemplateId { get; set; }
        public string Title { get; set; }
        public string MappedTemplate { get; set; }
    }
}
