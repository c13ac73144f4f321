using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>A list item explorer of a screen (ViewModelId) left its list: the screen shows the resource explorer on that side again.</summary>
    public class SwitchToResourceExplorerMessage
    {
        public Guid ViewModelId { get; set; }
        public ExplorerPosition ExplorerPosition { get; set; }
    }
}
