using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// Whether a list page renders in the modern or classic experience, and why.
    /// </summary>
    public enum SKListPageRenderType
    {
        [Description("Undefined")]
        Undefined,
        [Description("Modern")]
        Modern,
        [Description("Classic")]
        Classic
    }
}
