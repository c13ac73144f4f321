namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// A row of a security manager session report: one action taken on one resource.
    /// </summary>
    public class SMTransferredItem
    {
        /// <summary>What the row is about (the principal or the action's name).</summary>
        public string Title { get; set; }
        public SharePointSiteObject SPSiteObject { get; set; }
        /// <summary>The site, list or item acted on.</summary>
        public SMResource Resource { get; set; }
        public SecurityActionType ActionType { get; set; }
        public ItemMigrationStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }
}
