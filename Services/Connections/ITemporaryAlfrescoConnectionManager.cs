using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Alfresco;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>The Alfresco connections made during this run of the program without being saved.</summary>
    public interface ITemporaryAlfrescoConnectionManager
    {
        /// <summary>A copy of the connections kept, in the order made; none gives an empty list.</summary>
        List<AlfrescoConnection> GetAllAlfrescoConnections();

        /// <summary>Keeps the connection; one kept before to the same repository is replaced.</summary>
        void SaveAlfrescoConnection(AlfrescoConnection connection);
    }
}
