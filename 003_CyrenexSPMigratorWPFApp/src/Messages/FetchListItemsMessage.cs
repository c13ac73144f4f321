using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>A resource explorer of a screen (ViewModelId) opened a list: the screen shows its items on that side.</summary>
    public class FetchListItemsMessage
    {
        public Guid ViewModelId { get; set; }
        public ExplorerPosition ExplorerPosition { get; set; }
        /// <summary>The list opened.</summary>
        public Resource List { get; set; }
        /// <summary>The web the list is in.</summary>
        public string CurrentSiteUrl { get; set; }
    }
}
