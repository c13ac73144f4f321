using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels.Slack;

namespace Cyrenex.SPMigrator.Services.Connections
{
    /// <summary>The Slack workspaces the user signed in to and saved, kept between runs of the program.</summary>
    public interface ISlackConnectionManager
    {
        /// <summary>Every saved connection, in the order saved; none gives an empty list.</summary>
        List<SlackConnection> GetAllSlackConnections();

        /// <summary>Saves the connection; one saved before with the same Id is replaced.</summary>
        void SaveSlackConnection(SlackConnection slackConnection);

        /// <summary>Removes the saved connection with the connection's Id; false when there was none.</summary>
        bool DeleteSlackConnection(SlackConnection slackConnection);
    }
}
