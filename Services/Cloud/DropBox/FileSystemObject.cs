using System;

namespace Cyrenex.SPMigrator.Services.Cloud.DropBox
{
    /// <summary>A file or folder of a Dropbox account, as list_folder returns it.</summary>
    public class FileSystemObject
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>The item's path in the account ("/Docs/a.txt"); the root is "".</summary>
        public string Path { get; set; }
        public SKModels.SKFileSystemObjectType ItemType { get; set; }
        public long? Size { get; set; }
        public DateTime? ClientModified { get; set; }
        public DateTime? ServerModified { get; set; }
        /// <summary>Set when the item sits in a shared folder (its sharing details as Dropbox sends them).</summary>
        public object SharingInfo { get; set; }
        /// <summary>The folder this item was listed in.</summary>
        public FileSystemObject Parent { get; set; }
        /// <summary>Path laid out for SharePoint (target-safe names), set while a migration walks the tree.</summary>
        public string Url { get; set; }
        /// <summary>Path with the source names, set while a migration walks the tree.</summary>
        public string AbsoluteUrl { get; set; }
        /// <summary>Id the migration gave this folder; its children carry it as their parent id.</summary>
        public string TurboId { get; set; }
    }
}
