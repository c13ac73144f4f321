using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Events
{
    /// <summary>An inventory row (or a batch of them) to save into the report with this id.</summary>
    public class InventoryItemSaveEventArgs<T> : EventArgs
    {
        public T Item { get; set; }
        /// <summary>A batch of rows, saved together; Item is null then.</summary>
        public List<T> Items { get; set; }
        public Guid ReportId { get; set; }
        public SaveMode SaveMode { get; set; }
    }
}
