using System;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A list or library as a data-collection job read it (ItemCount and LastItemModifiedDate from the report's properties).</summary>
    public class SPO365List : SPListProperties
    {
        public Guid Id { get; set; }
        public Guid WebId { get; set; }
        /// <summary>Server-relative URL of its root folder.</summary>
        public bool IsLibrary { get; set; }
        public int FolderCount { get; set; }
        /// <summary>Bytes held by its files.</summary>
        public long Size { get; set; }
        public int UniquePermissionItemsCount { get; set; }
        public DateTime Created { get; set; }
        /// <summary>How many major versions the list keeps, and how many of them keep their minor versions.</summary>
        public int MajorVersionLimit { get; set; }
        public int MajorWithMinorVersionsLimit { get; set; }
    }
}
