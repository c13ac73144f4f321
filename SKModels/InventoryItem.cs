using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// One row of a file system or cloud inventory: a file or folder found at the source, with what
    /// an import needs to know about it (size, path length, owner rights) and the problems met (Tags).
    /// </summary>
    public class InventoryItem
    {
        /// <summary>The inventory report the row belongs to.</summary>
        public Guid? SessionId { get; set; }
        public string Name { get; set; }
        public SKFileSystemObjectType Type { get; set; }
        /// <summary>The path below the chosen source folder.</summary>
        public string Path { get; set; }
        /// <summary>The full source path (a local path or the cloud URL).</summary>
        public string FullPath { get; set; }
        public int PathLength { get; set; }
        /// <summary>The source's own id of the item (cloud imports).</summary>
        public string FileId { get; set; }
        public string Extention { get; set; }
        /// <summary>A file's bytes; a folder's, those of the files below it.</summary>
        public double Size { get; set; }
        /// <summary>A folder's files and folders below it.</summary>
        public int NoOfFiles { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        public string Author { get; set; }
        public ItemMigrationStatus Status { get; set; }
        public List<WarningOrErrorTag> Tags { get; set; } = new List<WarningOrErrorTag>();
        /// <summary>The item's access rules as text, when some are its own (not inherited).</summary>
        public string PermissionInfo { get; set; }
        public bool HasUniquePermissions { get; set; }
        public string Details { get; set; }
    }
}
