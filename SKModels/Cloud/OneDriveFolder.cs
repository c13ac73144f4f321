using System.Runtime.Serialization;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>The folder facet of a drive item: how many items it holds.</summary>
    [DataContract]
    public class OneDriveFolder
    {
        [DataMember(Name = "childCount")]
        public int ChildCount { get; set; }
    }
}
