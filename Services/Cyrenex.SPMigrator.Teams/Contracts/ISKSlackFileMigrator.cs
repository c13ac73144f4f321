using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Helper;

namespace Cyrenex.SPMigrator.Teams.Contracts
{
    /// <summary>Brings files shared in Slack into a team's files (a folder of the team site's library).</summary>
    public interface ISKSlackFileMigrator : IDisposable
    {
        /// <summary>
        /// Downloads each file from Slack (slackMigrationInfo.SlackConnection) and saves it in
        /// library, in folderUrl when one is given, else in the channel's folder, else at the root.
        /// </summary>
        Task MigrateContent(List<SlackFileInfo> files, SlackMigrationInfo slackMigrationInfo, SKListOrLibrary library, string folderUrl, SKChannel channel);
    }
}
