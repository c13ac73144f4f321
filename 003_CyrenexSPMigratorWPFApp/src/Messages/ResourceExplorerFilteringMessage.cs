using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>Asks a screen's (ViewModelId) explorer on one side (ExplorerPosition) to show only nodes of a kind (FilterByNodeType).</summary>
    public class ResourceExplorerFilteringMessage
    {
        public Guid ViewModelId { get; set; }
        public ExplorerPosition ExplorerPosition { get; set; }
        public SharePointSiteObject FilterByNodeType { get; set; }
    }
}
