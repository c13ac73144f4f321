namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>Whether a file may be migrated to its destination path, and what the destination already holds there.</summary>
    public class CanMigrateFileResult
    {
        public bool CanMigrateItem { get; set; }
        /// <summary>The path to migrate the file to.</summary>
        public string DestFilePath { get; set; }
        public bool IsFileExistsInTarget { get; set; }
        /// <summary>The id of the item already at DestFilePath, when there is one.</summary>
        public string DestItemId { get; set; }
        public string ModifiedDateInDest { get; set; }
        public bool IsException { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
