using System;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.SKModels.Alfresco;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>An Alfresco connection was made: the pickers reload and the one of the screen (ViewModelId) selects it.</summary>
    public class AutoAlfrescoConnectMessage
    {
        public Guid ViewModelId { get; set; }
        public ConnectionLocator ConnectionLocator { get; set; }
        public AlfrescoConnection Connection { get; set; }
    }
}
