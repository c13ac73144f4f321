using System;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A list or library as a data-collection job read it (ItemCount and LastItemModifiedDate from the report's properties).</summary>
    public class SPO365List : SPListProperties
    {
        public Guid Id { get; set; }
        public Guid WebId { get; set; }
        public string Title { get; set; }
        /// <summary>Server-relative URL of its root folder.</summary>
        public string Url { get; set; }
        public bool IsLibrary { get; set; }
        public int FolderCount { get; set; }
        /// <summary>Bytes held by its files.</summary>
        public long Size { get; set; }
        public int UniquePermissionItemsCount { get; set; }
        public DateTime Created { get; set; }
    }
}
