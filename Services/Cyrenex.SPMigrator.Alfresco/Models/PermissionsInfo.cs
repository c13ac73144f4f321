using System.Collections.Generic;

namespace Cyrenex.SPMigrator.Alfresco.Models
{
    /// <summary>A node's permissions: whether it inherits, and the entries set on the node itself.</summary>
    public class PermissionsInfo
    {
        public bool IsInheritanceEnabled { get; set; }
        public List<PermissionElement> LocallySet { get; set; } = new List<PermissionElement>();
    }
}
