using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>Where a request for access to a site stands.</summary>
    public enum SKAccessRequestStatus
    {
        [Description("Pending")]
        Pending,
        [Description("Approved")]
        Approved,
        [Description("Declined")]
        Declined
    }
}
