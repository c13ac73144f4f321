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
    }
}
