namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// Whether a date column shows friendly (relative) dates.
    /// </summary>
    public enum DateTimeFieldFriendlyFormatType
    {
    }
}
