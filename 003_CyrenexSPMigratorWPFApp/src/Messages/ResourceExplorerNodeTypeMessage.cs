using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>The source explorer of a screen (ViewModelId) picked a kind of node: the screen filters its target explorer to that kind.</summary>
    public class ResourceExplorerNodeTypeMessage
    {
        public Guid ViewModelId { get; set; }
        public SharePointSiteObject NodeType { get; set; }
    }
}
