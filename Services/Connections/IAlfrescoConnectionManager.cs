using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Alfresco;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>The Alfresco connections the user saved, kept between runs of the program.</summary>
    public interface IAlfrescoConnectionManager
    {
        /// <summary>Every saved connection, in the order saved; none gives an empty list.</summary>
        List<AlfrescoConnection> GetAllAlfrescoConnections();

        /// <summary>Saves the connection; one saved before to the same repository is replaced.</summary>
        void SaveAlfrescoConnection(AlfrescoConnection connection);

        /// <summary>Removes the saved connection to the connection's repository; false when there was none.</summary>
        bool DeleteAlfrescoConnection(AlfrescoConnection connection);
    }
}
