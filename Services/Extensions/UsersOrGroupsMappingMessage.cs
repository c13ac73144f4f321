using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>
    /// The user and group mappings of a source and a destination, saved in the mappings store
    /// under Key ("source root::destination root").
    /// </summary>
    public class UsersOrGroupsMappingMessage : MessageBase
    {
        public string Key { get; set; }

        public List<SKPeopleOrGroupInfo> UserOrGroupMappings { get; set; }
    }
}
