using Cyrenex.SPMigrator.WPF.App.SecurityManager;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager
{
    /// <summary>A pane asks its screen (ViewModelId) to run an operation on the site's permissions; RemovePermissions carries the rows chosen.</summary>
    public class WebPermissionOperationsMessage
    {
        public WebPermissionOperationsMessage(WebPermissionOperations operation, Guid viewModelId)
        {
            Operation = operation;
            ViewModelId = viewModelId;
        }

        public WebPermissionOperations Operation { get; }
        public Guid ViewModelId { get; }
        public List<SecurityGroup> SecurityGroups { get; set; }
        /// <summary>The list whose permissions the pane shows; null for the site's own.</summary>
        public string ListId { get; set; }
    }
}
