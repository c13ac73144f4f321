using System.Runtime.Serialization;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>
    /// A drive item of OneDrive (Graph driveItem): a file (FileType set) or a folder (FolderType set),
    /// or an item shared with the account (RemoteItem set). Dates stay the text the drive sends.
    /// </summary>
    [DataContract]
    public class OneDriveItem
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>Bytes (a folder's size is its content's).</summary>
        [DataMember(Name = "size")]
        public long Size { get; set; }

        /// <summary>The item's address in the drive; a migration replaces it with the path laid out for SharePoint.</summary>
        [DataMember(Name = "webUrl")]
        public string Url { get; set; }

        /// <summary>A short-lived address the file's content is read from without a token.</summary>
        [DataMember(Name = "@microsoft.graph.downloadUrl")]
        public string DownloadUrl { get; set; }

        [DataMember(Name = "createdDateTime")]
        public string CreatedDateTime { get; set; }

        [DataMember(Name = "lastModifiedDateTime")]
        public string LastModifiedDateTime { get; set; }

        [DataMember(Name = "createdBy")]
        public OneDriveIdentitySet CreatedBy { get; set; }

        [DataMember(Name = "lastModifiedBy")]
        public OneDriveIdentitySet LastModifiedBy { get; set; }

        /// <summary>Set for a file.</summary>
        [DataMember(Name = "file")]
        public OneDriveFile FileType { get; set; }

        /// <summary>Set for a folder.</summary>
        [DataMember(Name = "folder")]
        public OneDriveFolder FolderType { get; set; }

        /// <summary>Set when the item is shared.</summary>
        [DataMember(Name = "shared")]
        public OneDriveShared Shared { get; set; }

        /// <summary>Set for an item of another drive shared with the account.</summary>
        [DataMember(Name = "remoteItem")]
        public OneDriveRemoteItem RemoteItem { get; set; }

        /// <summary>The drive and folder holding the item.</summary>
        [DataMember(Name = "parentReference")]
        public OneDriveParentReference Parent { get; set; }

        [DataMember(Name = "fileSystemInfo")]
        public OneDriveFileSystemInfo fileSystemInfo { get; set; }

        /// <summary>Whether the item is another account's, shared with this one.</summary>
        public bool IsSharedItem { get; set; }

        /// <summary>Path with the source names, set while a migration walks the tree.</summary>
        public string AbsoluteUrl { get; set; }

        /// <summary>Id the migration gave this folder; its children carry it as their parent id.</summary>
        public string TurboId { get; set; }

        /// <summary>The folder this item was listed in (the explorer goes back up through it).</summary>
        public OneDriveItem ParentItem { get; set; }
    }
}
