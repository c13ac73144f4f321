namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// Rich text mode of a note or publishing column.
    /// </summary>
    public enum RichTextMode
    {
    }
}
