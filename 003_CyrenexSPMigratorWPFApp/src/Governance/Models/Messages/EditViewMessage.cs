using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages
{
    /// <summary>A saved chart's edit (or, with CanDelete, delete) asked of the screen ViewModelId names.</summary>
    public class EditViewMessage
    {
        public Guid ViewModelId { get; set; }
        public bool CanDelete { get; set; }
        public Controls.ChartCore.ChartCoreViewModel ChartCoreViewModel { get; set; }
    }
}
