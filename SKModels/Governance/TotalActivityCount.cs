using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>The rows of a "top N" report and the total of the counts over every object (not only the N shown).</summary>
    public class TotalActivityCount<T>
    {
        public List<PropertyCount<T>> ActivityCounts { get; set; } = new List<PropertyCount<T>>();
        public int TotalCount { get; set; }
    }
}
