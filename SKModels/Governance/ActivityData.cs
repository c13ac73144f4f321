using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>One series of a governance chart: its name and its points (a doughnut chart draws each point as a slice).</summary>
    public class ActivityData
    {
        public string Name { get; set; }
        public List<ActivityCount> Activities { get; set; } = new List<ActivityCount>();
    }
}
