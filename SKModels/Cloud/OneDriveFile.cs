using System.Runtime.Serialization;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>The file facet of a drive item.</summary>
    [DataContract]
    public class OneDriveFile
    {
        [DataMember(Name = "mimeType")]
        public string MimeType { get; set; }
    }
}
