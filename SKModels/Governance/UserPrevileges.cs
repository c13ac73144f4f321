using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A user with the highest permission level given to them on a site (or list).</summary>
    public class UserPrevileges
    {
        public SMUser User { get; set; }
        /// <summary>The permission level's name, e.g. "Full Control".</summary>
        public string HighestPrevilege { get; set; }
        public string SiteName { get; set; }
    }
}
