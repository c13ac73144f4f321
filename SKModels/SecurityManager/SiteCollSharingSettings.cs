using Cyrenex.SPMigrator.SKModels.Governance;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// A site collection's sharing settings. Uninitialized link type or permission means the site
    /// follows the tenant's default.
    /// </summary>
    public class SiteCollSharingSettings
    {
        public SMResource SiteCollection { get; set; }
        public SharingCapabilities SharingCapability { get; set; }
        public SharingLinkType DefaultSharingLinkType { get; set; }
        public SharingPermissionType DefaultLinkPermission { get; set; }
        public SharingDomainRestrictionModes SharingDomainRestrictionMode { get; set; }
        public string SharingAllowedDomainList { get; set; }
        public string SharingBlockedDomainList { get; set; }
        /// <summary>Whether members who are not owners may share the site.</summary>
        public bool MembersCanShare { get; set; }
    }
}
