namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>A file or folder of a Box account. The root folder's id is "0".</summary>
    public class BoxItem
    {
        public string Id { get; set; }
        public BoxModelItemType Type { get; set; }
        public string Name { get; set; }
        /// <summary>Bytes (a folder's size is its content's).</summary>
        public long Size { get; set; }
        /// <summary>Dates as Box sends them (ISO 8601 text).</summary>
        public string Created_at { get; set; }
        public string Modified_at { get; set; }
        public BoxUserOrGroup Created_by { get; set; }
        public BoxUserOrGroup Modified_by { get; set; }
        public BoxUserOrGroup Owned_By { get; set; }
        public BoxSharedLink Shared_link { get; set; }
        /// <summary>The folder this item was listed in.</summary>
        public BoxItem Parent { get; set; }
        /// <summary>The user whose account the item was read as (an admin reading another user's items), else null.</summary>
        public string AsUserId { get; set; }
        /// <summary>Whose the item is, seen from the account shown.</summary>
        public FileBelongsTo FileBelongsTo { get; set; }
        /// <summary>Path laid out for SharePoint (target-safe names), set while a migration walks the tree.</summary>
        public string Url { get; set; }
        /// <summary>Path with the source names, set while a migration walks the tree.</summary>
        public string AbsoluteUrl { get; set; }
        /// <summary>Id the migration gave this folder; its children carry it as their parent id.</summary>
        public string TurboId { get; set; }
    }
}
