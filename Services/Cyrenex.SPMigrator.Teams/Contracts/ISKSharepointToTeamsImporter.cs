using System;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;

namespace Cyrenex.SPMigrator.Teams.Contracts
{
    /// <summary>The Teams side of a SharePoint to Teams job: the channels libraries become.</summary>
    public interface ISKSharepointToTeamsImporter : IDisposable
    {
        Task<SKChannel> CreateChannel(MicrosoftConnection connection, string name, string description, string teamId);
        Task<SKChannelMigrationInfo> StartChannelMigration(MicrosoftConnection connection, string teamId, SPToTeamsCopyOptionsMessage copyOptions);

        /// <summary>
        /// Copies the files and folders of the source library (copyOptions.TeamMigrationItem.SKListBase,
        /// on the run's source connection) into destinationUrl, the channel's folder of the team
        /// site's library; with IsMerge every file lands directly in that folder.
        /// </summary>
        Task MigrateChannelContent(SPToTeamsCopyOptionsMessage copyOptions, SKListOrLibrary library, string destinationUrl);
    }
}
