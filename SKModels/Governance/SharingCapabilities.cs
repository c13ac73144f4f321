using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// External sharing a site or tenant allows (the SharePoint setting).
    /// </summary>
    public enum SharingCapabilities
    {
        [Description("Only people in your organization")]
        Disabled,
        [Description("Existing guests")]
        ExistingExternalUserSharingOnly,
        [Description("New and existing guests")]
        ExternalUserSharingOnly,
        [Description("Anyone")]
        ExternalUserAndGuestSharing
    }
}
