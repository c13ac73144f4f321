namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>The templates dialog's answer: the edit to run and what to do with it.</summary>
    public class BulkEditTemplateMessage
    {
        public SKBulkUpdateTemplate SKBulkEditTemplate { get; set; }
        public BulkEditMetadataAction BulkEditMetadataAction { get; set; }
    }
}
