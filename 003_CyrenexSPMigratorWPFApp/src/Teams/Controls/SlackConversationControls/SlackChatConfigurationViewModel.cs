using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls
{
    /// <summary>
    /// A row of the chats configuration step: one picked Slack chat and where it goes in Teams. A
    /// direct chat goes to a one-on-one chat, or (CanMigrateAsGroupChat) to a group chat of topic
    /// DestName; a group chat goes to the group chat of topic DestName, an existing one when the
    /// tenant has a chat of that topic.
    /// </summary>
    public class SlackChatConfigurationViewModel : PropertyChangedBase
    {
        private string destName;
        private bool canMigrate = true;
        private bool canMigrateFiles = true;
        private bool canMigrateConversations = true;
        private bool canMigrateAsGroupChat;
        private string actionDescription;

        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsIM { get; set; }
        public bool IsMPIM { get; set; }

        /// <summary>The topic of the Teams group chat the Slack chat goes into.</summary>
        public string DestName
        {
            get => destName;
            set { destName = value; NotifyOfPropertyChange(() => DestName); }
        }

        public bool CanMigrate
        {
            get => canMigrate;
            set { canMigrate = value; NotifyOfPropertyChange(() => CanMigrate); }
        }

        public bool CanMigrateFiles
        {
            get => canMigrateFiles;
            set { canMigrateFiles = value; NotifyOfPropertyChange(() => CanMigrateFiles); }
        }

        public bool CanMigrateConversations
        {
            get => canMigrateConversations;
            set { canMigrateConversations = value; NotifyOfPropertyChange(() => CanMigrateConversations); }
        }

        /// <summary>A direct chat taken into a group chat (of topic DestName) rather than a one-on-one chat.</summary>
        public bool CanMigrateAsGroupChat
        {
            get => canMigrateAsGroupChat;
            set { canMigrateAsGroupChat = value; NotifyOfPropertyChange(() => CanMigrateAsGroupChat); }
        }

        /// <summary>What the migration will do with the chat, as the review step lists it.</summary>
        public string ActionDescription
        {
            get => actionDescription;
            set { actionDescription = value; NotifyOfPropertyChange(() => ActionDescription); }
        }
    }
}
