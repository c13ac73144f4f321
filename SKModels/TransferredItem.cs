namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// One row of the migration report: an object, where it came from and went to, and what happened to it.
    /// </summary>
    public class TransferredItem
    {
        /// <summary>The row's own id in the report store; later writes of the row find it by this id.</summary>
        public System.Guid ItemId { get; set; } = System.Guid.NewGuid();
        public string Title { get; set; }
        public string SourceObjectId { get; set; }
        public string SourcePath { get; set; }
        public string SourceSiteName { get; set; }
        public string DestinationPath { get; set; }
        public string DestinationListId { get; set; }
        public double Size { get; set; }
        public MigrateAction Action { get; set; }
        public ItemMigrationStatus Status { get; set; }
        public string Details { get; set; }
        /// <summary>The id of the report the row belongs to.</summary>
        public System.Guid? SessionId { get; set; }
        public System.DateTime Date { get; set; }
        /// <summary>The label of the object's kind (see SKConstant.SiteObjectTypes).</summary>
        public string Type { get; set; }
        public SharePointSiteObject SPObject { get; set; }
        /// <summary>How much a pre-migration check finding weighs (NotSupported: the item cannot be migrated).</summary>
        public PreCheckItemPriority PreCheckPriority { get; set; }
        public string SourceListId { get; set; }
        public string SourceSiteUrl { get; set; }
        public string SourceWebId { get; set; }
        public string DestinationSiteName { get; set; }
        public string DestinationSiteUrl { get; set; }
        /// <summary>The title of the destination site (web) the row's object went to.</summary>
        public string DestinationTitle { get; set; }
        /// <summary>Whether the row advances the migration's progress bar (rows for parts of an item already counted do not).</summary>
        public bool CanIncrementProgressBar { get; set; } = true;
    }
}
