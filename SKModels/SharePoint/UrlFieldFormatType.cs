namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// How a URL column shows its value.
    /// </summary>
    public enum UrlFieldFormatType
    {
    }
}
