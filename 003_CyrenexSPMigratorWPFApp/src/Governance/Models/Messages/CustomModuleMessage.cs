using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages
{
    /// <summary>A custom report module was made (its first chart was saved) in the governance run ViewModelId names.</summary>
    public class CustomModuleMessage
    {
        public SKGovernance.Services.Models.ReportItem ReportItem { get; set; }
        public Guid ViewModelId { get; set; }
    }
}
