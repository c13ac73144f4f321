using System;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Helper.MessageType
{
    /// <summary>
    /// A SharePoint connection was made, changed or removed: the pickers reload, and the picker of
    /// the screen (ViewModelId) and side (ConnectionLocator) that asked for it selects it.
    /// </summary>
    public class AutoConnectMessage
    {
        public Guid ViewModelId { get; set; }
        /// <summary>The picker that asked for the connection (a Services.Connections.ConnectionLocator).</summary>
        public Services.Connections.ConnectionLocator ConnectionLocator { get; set; }
        public Connection Connection { get; set; }
        public ConnectionSaveMode Mode { get; set; }
    }
}
