using System;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// A connection picker asks its screen (ViewModelId) for a new connection of a kind, starting
    /// from the address the user typed; the answer comes back as an AutoConnectMessage for the
    /// picker's side (ConnectionLocator).
    /// </summary>
    public class AddConnectionMessage
    {
        public Guid ViewModelId { get; set; }
        public ConnectionLocator ConnectionLocator { get; set; }
        public ConnectionType ConnectionType { get; set; }
        public string SiteUrl { get; set; }
    }
}
