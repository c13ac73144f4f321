using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>How a chart axis aggregates its rows (the saved chart's YAggregate holds the description).</summary>
    public enum StringAggregate
    {
        [Description("Count")]
        Count,
        [Description("Distinct Count")]
        DistinctCount
    }
}
