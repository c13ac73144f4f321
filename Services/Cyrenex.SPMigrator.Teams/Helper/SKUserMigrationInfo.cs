using System.Collections.Generic;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Slack;

namespace Cyrenex.SPMigrator.Teams.Helper
{
    /// <summary>
    /// One Slack user's direct chats to migrate as that user: the user's own Slack sign-in, the
    /// Microsoft 365 account the chats are posted with (the user's stored one, else the wizard's)
    /// and the chats.
    /// </summary>
    public class SKUserMigrationInfo
    {
        public SlackConnection SlackUserConnection { get; set; }
        public MicrosoftConnection MicrosoftConnection { get; set; }
        public List<SKChatMigrationInfo> ChatMigrationInfo { get; set; } = new List<SKChatMigrationInfo>();
    }
}
