namespace Cyrenex.SPMigrator.SKModels.SharePoint
{
    /// <summary>
    /// A number column.
    /// </summary>
    public class SKFieldNumber : SKField
    {
        public bool ShowAsPercentage { get; set; }
    }
}
