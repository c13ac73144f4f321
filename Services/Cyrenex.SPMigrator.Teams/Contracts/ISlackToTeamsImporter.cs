/*
 * Declares the Slack to Teams import: one call takes the job's configured teams, the other a list
 * of channels, each with the SlackMigrationInfo that holds both connections and the chosen
 * options.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Helper;

namespace Cyrenex.SPMigrator.Teams.Contracts
{
    /// <summary>Brings Slack channels, with their members and conversations, into teams.</summary>
    public interface ISlackToTeamsImporter : IDisposable
    {
        Task StartSlackToTeamsMigration(List<TeamConfiguredResource> teams, SlackMigrationInfo slackMigrationInfo);
        Task MigrateChannels(List<ChannelConfiguredResource> channels, SlackMigrationInfo slackMigrationInfo);
    }
}
