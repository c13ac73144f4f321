using System;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A list or library as a data-collection job read it.</summary>
    public class SPO365List
    {
        public Guid Id { get; set; }
        public Guid WebId { get; set; }
        public string Title { get; set; }
        /// <summary>Server-relative URL of its root folder.</summary>
        public string Url { get; set; }
        public bool IsLibrary { get; set; }
        public int ItemCount { get; set; }
        public int FolderCount { get; set; }
        /// <summary>Bytes held by its files.</summary>
        public long Size { get; set; }
        public int UniquePermissionItemsCount { get; set; }
        public DateTime LastItemModifiedDate { get; set; }
    }
}
