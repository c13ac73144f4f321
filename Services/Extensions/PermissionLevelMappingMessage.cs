using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>
    /// The permission level mappings of a source and a destination, saved in the mappings store
    /// under Key ("source site::destination site").
    /// </summary>
    public class PermissionLevelMappingMessage : MessageBase
    {
        public string Key { get; set; }

        public List<SKPermission> PermissionMappings { get; set; }
    }
}
