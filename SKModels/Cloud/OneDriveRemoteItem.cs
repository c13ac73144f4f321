using System.Runtime.Serialization;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>The item of another drive a shared item stands for.</summary>
    [DataContract]
    public class OneDriveRemoteItem
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>Set when the remote item is a file.</summary>
        [DataMember(Name = "file")]
        public OneDriveFile FileType { get; set; }

        [DataMember(Name = "folder")]
        public OneDriveFolder FolderType { get; set; }

        /// <summary>The drive holding the remote item.</summary>
        [DataMember(Name = "parentReference")]
        public OneDriveParentReference Parent { get; set; }
    }
}
