using System;

namespace Cyrenex.SPMigrator.SKModels.Events
{
    /// <summary>A report row to save into the report with this id.</summary>
    public class TransferredItemSaveEventArgs : EventArgs
    {
        public TransferredItem Item { get; set; }
        /// <summary>A batch of rows, saved together; Item is null then.</summary>
        public System.Collections.Generic.List<TransferredItem> Items { get; set; }
        /// <summary>An inventory row (file system or cloud inventory) to save instead; Item is null then.</summary>
        public InventoryItem InventoryItem { get; set; }
        public Guid ReportId { get; set; }
        public SaveMode SaveMode { get; set; }
    }
}
