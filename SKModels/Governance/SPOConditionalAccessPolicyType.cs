using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// Access a site allows from unmanaged devices (SharePoint conditional access policy).
    /// </summary>
    public enum SPOConditionalAccessPolicyType
    {
        [Description("Allow full access")]
        AllowFullAccess,
        [Description("Allow limited, web-only access")]
        AllowLimitedAccess,
        [Description("Block access")]
        BlockAccess
    }
}
