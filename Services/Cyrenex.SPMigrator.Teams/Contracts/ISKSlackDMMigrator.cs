using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.Teams.Helper;

namespace Cyrenex.SPMigrator.Teams.Contracts
{
    /// <summary>Brings Slack direct chats into Teams chats.</summary>
    public interface ISKSlackDMMigrator : IDisposable
    {
        Task StartChatsMigrations(SlackMigrationInfo slackMigrationInfo, List<SKChatMigrationInfo> chats);

        /// <summary>Each user's direct chats, read with the user's Slack sign-in and posted with the user's Microsoft 365 account.</summary>
        Task StartUsersDMsMigrations(SlackMigrationInfo slackMigrationInfo, List<SKUserMigrationInfo> users);
    }
}
