using System.Runtime.Serialization;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>Who did something to a drive item or owns a drive: a user or a group.</summary>
    [DataContract]
    public class OneDriveIdentitySet
    {
        [DataMember(Name = "user")]
        public OneDriveIdentity User { get; set; }

        [DataMember(Name = "group")]
        public OneDriveIdentity Group { get; set; }
    }
}
