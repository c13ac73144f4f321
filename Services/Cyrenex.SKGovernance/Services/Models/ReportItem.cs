using System;
using Cyrenex.SPMigrator.SKModels.Governance;

namespace Cyrenex.SKGovernance.Services.Models
{
    /// <summary>A report module the user made (a custom module of saved charts), as the store keeps it.</summary>
    public class ReportItem
    {
        public Guid ID { get; set; }
        public ReportModule ReportModule { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
