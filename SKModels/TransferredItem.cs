namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// One row of the migration report: an object, where it came from and went to, and what happened to it.
    /// </summary>
    public class TransferredItem
    {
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
    }
}
