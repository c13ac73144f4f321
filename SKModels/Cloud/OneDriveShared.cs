using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>The shared facet of a drive item: the roles the account has on it.</summary>
    [DataContract]
    public class OneDriveShared
    {
        [DataMember(Name = "effectiveRoles")]
        public List<string> effectiveRoles { get; set; }
    }
}
