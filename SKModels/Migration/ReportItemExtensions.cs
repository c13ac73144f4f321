using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.SKModels.Migration
{
    /// <summary>
    /// Updates of the report rows of a batch of files. The rows are keyed by their TransferredItem, and the
    /// value of each is the id of its source file, which is the FileId of each of the file's versions.
    /// </summary>
    public static class ReportItemExtensions
    {
        /// <summary>
        /// Points the row of the version's file at new source and destination values (those the new item
        /// sets). The row keeps its object, so the row already saved is the one later saves update.
        /// </summary>
        public static void ReplaceKey(this Dictionary<TransferredItem, string> reportItems, FileVersionInfo version, TransferredItem newItem)
        {
            var row = FindRow(reportItems, version);
            if (row == null || newItem == null)
                return;
            if (newItem.SourceObjectId != null) row.SourceObjectId = newItem.SourceObjectId;
            if (newItem.SourcePath != null) row.SourcePath = newItem.SourcePath;
            if (newItem.DestinationPath != null) row.DestinationPath = newItem.DestinationPath;
        }

        /// <summary>
        /// Sets the action, and the status when one is given, of the row of the version's file.
        /// </summary>
        public static void NotifyStatus(this Dictionary<TransferredItem, string> reportItems, FileVersionInfo version, MigrateAction action, ItemMigrationStatus? status = null)
        {
            var row = FindRow(reportItems, version);
            if (row == null)
                return;
            row.Action = action;
            if (status.HasValue)
                row.Status = status.Value;
        }

        private static TransferredItem FindRow(Dictionary<TransferredItem, string> reportItems, FileVersionInfo version)
        {
            if (reportItems == null || version == null)
                return null;
            return reportItems.FirstOrDefault(r => r.Value == version.FileId).Key;
        }
    }
}
