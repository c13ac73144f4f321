namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// What a date column holds.
    /// </summary>
    public enum DateTimeFormat
    {
        DateOnly,
        DateTime
    }
}
