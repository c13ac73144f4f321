using System;

namespace Cyrenex.SPMigrator.WPF.App.Messages.SecurityManager
{
    /// <summary>Tells a groups pane (ViewModelId) that the permissions of its site (ListId null) or list changed, so it reloads them.</summary>
    public class GroupPermissionsUpdatedMessage
    {
        public Guid ViewModelId { get; set; }
        public string ListId { get; set; }
    }
}
