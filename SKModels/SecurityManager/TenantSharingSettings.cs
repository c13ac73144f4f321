using Cyrenex.SPMigrator.SKModels.Governance;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>The tenant's sharing settings: the most its site collections may allow, and their defaults.</summary>
    public class TenantSharingSettings
    {
        public SharingCapabilities SharingCapability { get; set; }
        public SharingDomainRestrictionModes SharingDomainRestrictionMode { get; set; }
        /// <summary>Domains separated by spaces.</summary>
        public string SharingAllowedDomainList { get; set; }
        public string SharingBlockedDomainList { get; set; }
        public SharingLinkType DefaultSharingLinkType { get; set; }
        public SharingPermissionType DefaultLinkPermission { get; set; }
    }
}
