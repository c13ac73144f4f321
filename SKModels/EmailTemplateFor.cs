namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>The mails the program sends, each with its own HTML template.</summary>
    public enum EmailTemplateFor
    {
        Feedback,
        SendReport,
        MigrationAlert
    }
}
