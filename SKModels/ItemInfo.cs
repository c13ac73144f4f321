namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Result of looking an item up in the destination.
    /// </summary>
    public class ItemInfo
    {
        public bool IsFileExistsInTarget { get; set; }
        public string DestItemID { get; set; }
        public string ModifiedDate { get; set; }
        /// <summary>Set instead of DestItemID when several destination items match.</summary>
        public string MutliItemsMessage { get; set; }
    }
}
