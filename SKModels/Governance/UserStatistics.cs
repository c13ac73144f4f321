using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A user of a site collection as the user statistics report shows it.</summary>
    public class UserStatistics
    {
        public SMUser User { get; set; }
        /// <summary>Objects (items, lists, webs) where the user is given permissions of their own.</summary>
        public int UniquePermissionsCount { get; set; }
        /// <summary>The groups of the site the user is a member of.</summary>
        public int GroupsCount { get; set; }
        public System.DateTime? LastActivity { get; set; }
    }
}
