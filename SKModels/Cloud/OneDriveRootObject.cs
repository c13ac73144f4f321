using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>
    /// A reply of the OneDrive REST API: a drive (its owner) or a page of drive items (value, with
    /// the address of the next page while there is one).
    /// </summary>
    [DataContract]
    public class OneDriveRootObject
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>The drive's owner (a user, or a group for a group's drive).</summary>
        [DataMember(Name = "owner")]
        public OneDriveIdentitySet OwnerDetails { get; set; }

        [DataMember(Name = "value")]
        public List<OneDriveItem> Items { get; set; } = new List<OneDriveItem>();

        [DataMember(Name = "@odata.nextLink")]
        public string NextLink { get; set; }
    }
}
