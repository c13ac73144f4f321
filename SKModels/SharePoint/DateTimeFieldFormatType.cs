namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// Date format of a calculated column's result.
    /// </summary>
    public enum DateTimeFieldFormatType
    {
    }
}
