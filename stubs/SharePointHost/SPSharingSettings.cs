// Stand-in for the sharing settings SharePoint keeps for a tenant and for each site collection.
// Values are the names SharePoint gives them (e.g. "ExternalUserSharingOnly", "AllowList").
namespace SharePointHost
{
    public class SPSharingSettings
    {
        public string SharingCapability { get; set; } = "ExternalUserSharingOnly";
        public string SharingDomainRestrictionMode { get; set; } = "None";
        public string SharingAllowedDomainList { get; set; }
        public string SharingBlockedDomainList { get; set; }
        public string DefaultSharingLinkType { get; set; } = "Uninitialized";
        public string DefaultLinkPermission { get; set; } = "Uninitialized";
    }
}
