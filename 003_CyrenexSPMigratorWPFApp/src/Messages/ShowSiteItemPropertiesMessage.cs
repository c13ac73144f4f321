using System;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>An explorer of a screen (ViewModelId) asks it to show the properties of a site item (a user, a permission level, a workflow ...).</summary>
    public class ShowSiteItemPropertiesMessage
    {
        public Guid ViewModelId { get; set; }
        public object Item { get; set; }
        public SharePointSiteObject ObjectType { get; set; }
        /// <summary>The connection a site explorer reads a list's or library's properties with (Item is its node's Resource).</summary>
        public Cyrenex.SPMigrator.Helper.Common.Connection Connection { get; set; }
    }
}
