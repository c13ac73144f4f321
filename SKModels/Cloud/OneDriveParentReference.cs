using System.Runtime.Serialization;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>Where a drive item is: its drive and its folder.</summary>
    [DataContract]
    public class OneDriveParentReference
    {
        [DataMember(Name = "driveId")]
        public string DriveId { get; set; }

        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "path")]
        public string Path { get; set; }
    }
}
