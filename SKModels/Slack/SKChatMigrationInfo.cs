using Cyrenex.SPMigrator.SKModels.Teams;

namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>A Slack direct chat chosen for migration into a Teams chat.</summary>
    public class SKChatMigrationInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>The screens list only the chats chosen; the scheduled settings screen clears it for a chat switched off.</summary>
        public bool CanMigrate { get; set; } = true;
        /// <summary>The Slack chat itself (members, kind, creation date).</summary>
        public SlackConversation Conversation { get; set; }
        public ChatType ChatType { get; set; }
        /// <summary>The Teams chat it goes into: an existing chat of that topic, or one to create.</summary>
        public SKChat Chat { get; set; }
        public bool CanMigrateFiles { get; set; }
        public bool CanMigrateConversationsAsPosts { get; set; }
    }
}
