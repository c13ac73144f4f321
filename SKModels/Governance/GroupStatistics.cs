using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A group of a site collection as the group statistics report shows it.</summary>
    public class GroupStatistics
    {
        public SMGroup Group { get; set; }
        /// <summary>Objects (items, lists, webs) where the group is given permissions of their own.</summary>
        public int UniquePermissionsCount { get; set; }
    }
}
