using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.WPF.App.SecurityManager;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager
{
    /// <summary>
    /// A groups pane asks its screen (ViewModelId) to act on one permission row (SecurityGroup) or,
    /// with SecurityGroup null, on the selected rows (SecurityGroups) of the site at SiteUrl.
    /// </summary>
    public class PermissionsMessage
    {
        public PermissionAction PermissionAction { get; set; }
        public SecurityGroup SecurityGroup { get; set; }
        public List<SecurityGroup> SecurityGroups { get; set; }
        public Connection Connection { get; set; }
        public string SiteUrl { get; set; }
        public Guid ViewModelId { get; set; }
        /// <summary>The list whose permissions the pane shows; null for the site's own.</summary>
        public string ListId { get; set; }
    }
}
