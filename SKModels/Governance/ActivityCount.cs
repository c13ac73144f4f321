using System;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>One point of an ActivityData series: a named count (a slice), or a count on a date.</summary>
    public class ActivityCount
    {
        public string Name { get; set; }
        public DateTime ActivityDate { get; set; }
        public int Count { get; set; }
    }
}
