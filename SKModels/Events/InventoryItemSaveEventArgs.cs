using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Events
{
    /// <summary>
    /// An inventory row (Item) or a batch of rows (Items, when not null) to save into the report
    /// with this id.
    /// </summary>
    public class InventoryItemSaveEventArgs<T> : EventArgs
    {
        public T Item { get; set; }
        public List<T> Items { get; set; }
        public Guid ReportId { get; set; }
        public SaveMode SaveMode { get; set; }
    }
}
