using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A group of a site collection as the group statistics report shows it.</summary>
    public class GroupStatistics
    {
        public SMGroup Group { get; set; }
        /// <summary>Objects (items, lists, webs) where the group is given permissions of their own.</summary>
        public int UniquePermissionsCount { get; set; }
        /// <summary>The site collection the group belongs to.</summary>
        public string SiteName { get; set; }
        /// <summary>The group is given Full Control somewhere.</summary>
        public bool HasHighestPrivileges { get; set; }
        public bool HasExtenalUsers { get; set; }
        /// <summary>The group's owner is no longer a user of the site (an orphaned account).</summary>
        public bool IsOwnerDeadUser { get; set; }
    }
}
