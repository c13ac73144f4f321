using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>
    /// What a governance report asks for: the period (a preset DateFilter, or FromDateTime and
    /// ToDateTime for a custom range) applied to DateFilterColumn, the audit operations it counts,
    /// the column filters and orders of its grid, and at most Limit rows (0 for all).
    /// </summary>
    public class AuditFilter
    {
        public DateFilter DateFilter { get; set; }
        public DateTime? FromDateTime { get; set; }
        public DateTime? ToDateTime { get; set; }
        /// <summary>The column of the report's rows the period applies to (e.g. LastItemModifiedDate).</summary>
        public string DateFilterColumn { get; set; }
        public List<AuditOperation> AuditOperations { get; set; }
        public int Limit { get; set; }
        /// <summary>Whether the rows carry the user who acted.</summary>
        public bool IncludeUser { get; set; }
        public bool OnlyExternalUser { get; set; }
        /// <summary>The name of the report whose grouping the rows take.</summary>
        public string GroupByName { get; set; }
        public List<ViewFilter> ViewFilters { get; set; }
        public List<OrderBy> Orders { get; set; }
    }
}
