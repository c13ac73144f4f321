namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// An item (file or folder) read from a cloud source (Box, Dropbox, OneDrive) and laid out
    /// as it will be placed in SharePoint: Url is built from the target-safe titles.
    /// </summary>
    public class SKCloudItemInfo
    {
        /// <summary>Id given to the item for this migration; ParentId points at its parent's ID.</summary>
        public string ID { get; set; }
        public string ParentId { get; set; }
        /// <summary>Id of the item in the cloud source.</summary>
        public string ItemId { get; set; }
        public SharePointSiteObject Type { get; set; }
        public string Url { get; set; }
        public string AbsoluteUrl { get; set; }
        public string FullUrl { get; set; }
        public string Name { get; set; }
        public string NameWithOutExtension { get; set; }
        public string Extension { get; set; }
        /// <summary>A file's size in bytes (0 for folders).</summary>
        public long Size { get; set; }
        /// <summary>A folder's number of direct children.</summary>
        public int ItemsCount { get; set; }
        /// <summary>Name of the item in the source, before special characters were replaced.</summary>
        public string SourceItemTitle { get; set; }
        public string Author { get; set; }
        public string Editor { get; set; }
        /// <summary>Dates as the source sends them (text).</summary>
        public string Created { get; set; }
        public string Modified { get; set; }
        public bool IsRootItem { get; set; }
        /// <summary>The item sits in a drive shared with the user (OneDrive); SharedDriveId names that drive.</summary>
        public bool IsSharedItem { get; set; }
        public string SharedDriveId { get; set; }
        public string OwnedById { get; set; }
        public SKSharingLink SharingLink { get; set; }
        public string AdditionalInfo { get; set; }
    }
}
