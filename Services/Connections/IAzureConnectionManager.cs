using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>The Azure storage connections the program keeps between runs.</summary>
    public interface IAzureConnectionManager
    {
        /// <summary>The Azure storage account migrations may be staged through (turbo); null when none is saved.</summary>
        AzureConnection GetConnection();

        /// <summary>The Azure access the Slack chat migration reads its token through (one with a SlackAccessKey); null when none is saved.</summary>
        AzureConnection GetSlackAccessConnection();

        /// <summary>Saves the storage account migrations are staged through, replacing the one saved before.</summary>
        void SaveConnection(AzureConnection connection);
    }
}
