using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.Slack;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls
{
    /// <summary>
    /// A row of the Slack chats lists (direct and group chats): the chat, its members, and whether it
    /// is picked (IsSelected), and what of it is migrated: the chat at all (CanMigrate), its messages
    /// (CanMigrateConversations) and its files (CanMigrateFiles).
    /// </summary>
    public class SlackConversationViewModel : PropertyChangedBase
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsIM { get; set; }
        public bool IsMPIM { get; set; }
        public bool IsGroup { get; set; }
        public bool IsChannel { get; set; }
        public bool IsArchived { get; set; }
        public bool IsOrgShared { get; set; }
        public List<SlackUser> Members { get; set; }
        public List<string> MembersIds { get; set; }
        public string Created { get; set; }
        /// <summary>The id of the member who started a group chat.</summary>
        public string CreatedBy { get; set; }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; NotifyOfPropertyChange(() => IsSelected); }
        }

        private bool canMigrate;
        public bool CanMigrate
        {
            get { return canMigrate; }
            set { canMigrate = value; NotifyOfPropertyChange(() => CanMigrate); }
        }

        private bool canMigrateConversations;
        public bool CanMigrateConversations
        {
            get { return canMigrateConversations; }
            set { canMigrateConversations = value; NotifyOfPropertyChange(() => CanMigrateConversations); }
        }

        private bool canMigrateFiles;
        public bool CanMigrateFiles
        {
            get { return canMigrateFiles; }
            set { canMigrateFiles = value; NotifyOfPropertyChange(() => CanMigrateFiles); }
        }
    }
}
