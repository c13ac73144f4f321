using System.Runtime.Serialization;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>The dates the item's file system gave it (text, as the drive sends them).</summary>
    [DataContract]
    public class OneDriveFileSystemInfo
    {
        [DataMember(Name = "createdDateTime")]
        public string createdDateTime { get; set; }

        [DataMember(Name = "lastModifiedDateTime")]
        public string lastModifiedDateTime { get; set; }
    }
}
