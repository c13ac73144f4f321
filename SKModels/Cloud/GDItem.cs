using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>A Google Drive file or folder (a folder's MIME type holds "folder"). The top is id "0".</summary>
    public class GDItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>The title, as the explorer's grid shows it.</summary>
        public string Name => Title;
        public string MimeType { get; set; }
        public ItemType Type { get; set; }
        public long? FileSize { get; set; }
        /// <summary>Dates as Drive sends them (ISO 8601 text).</summary>
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        public List<string> OwnerNames { get; set; } = new List<string>();
        public string LastModifyingUserName { get; set; }
        /// <summary>The folders holding the item; a parent's own Parents are linked as the explorer opens folders.</summary>
        public List<GDItem> Parents { get; set; } = new List<GDItem>();
        /// <summary>Whether this (parent) entry is the drive's root.</summary>
        public bool IsRoot { get; set; }
        /// <summary>The API address of the first parent.</summary>
        public string ParentUrl { get; set; }
        /// <summary>Who shared the item with the account; null for the account's own items.</summary>
        public GDUser SharingUser { get; set; }
        public string Url { get; set; }
    }
}
