namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A date and time column: whether it holds the date only or the date with its time.
    /// </summary>
    public class SKFieldDateTime : SKField
    {
        public DateTimeFormat Format { get; set; }
    }
}
