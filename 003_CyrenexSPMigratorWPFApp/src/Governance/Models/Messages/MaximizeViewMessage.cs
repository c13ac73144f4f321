using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages
{
    /// <summary>Asks the screen ViewModelId names to show a widget maximized (in MaximizeGraphViewModel).</summary>
    public class MaximizeViewMessage
    {
        public Guid ViewModelId { get; set; }
        public Controls.MaximizeGraphViewModel MaximizeGraphViewModel { get; set; }
    }
}
