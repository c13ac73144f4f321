/*
 * Bindable row that pairs a Teams channel (SKChannel) with a Slack source channel (SlackChannel)
 * and carries that channel's migration options, validation flags and display text. Most setters
 * store the value and then raise PropertyChanged through Caliburn.Micro's NotifyOfPropertyChange,
 * so bound controls refresh. Two setters do more than that. Changing KindOfChannel also marks
 * IsKindOfChannelChanged, and setting CanMigrateConversations also sets ConversationsMigrateAs.
 * IsNotDefaultChannel is computed from DestName and CanMigrate. The auto-properties raise no
 * notification, so bound UI does not see later changes made to them in code.
 */
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using System;
using SKModels = Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer
{
    public class ChannelResource : Caliburn.Micro.PropertyChangedBase
    {
        bool isSelected;
        /// <summary>
        /// A new row starts as a valid name until validation sets this flag to false.
        /// </summary>
        bool isValidName = true;
        Cyrenex.SPMigrator.SKModels.Teams.SKChannel resource;
        Cyrenex.SPMigrator.SKModels.Slack.SlackChannel conversation;
        /// <summary>
        /// All three migrate flags start as true, so a new row is opted in to migrating the
        /// channel, its files and its conversations.
        /// </summary>
        bool canMigrate = true;
        bool canMigrateFiles = true;
        bool canMigrateConversations = true;
        string destName;
        bool isDuplicateChannelName;
        bool isChannelExist;
        private KindOfChannel kindOfChannel;
        bool isKindOfChannelChanged;
        string tokenUser;
        /// <summary>
        /// This field starts at the enum's default value, not at Enable, even though
        /// canMigrateConversations starts as true. It only follows that flag once the
        /// CanMigrateConversations setter runs.
        /// </summary>
        SKModels.Teams.ConversationsMigrateAs conversationsMigrateAs;
        string description;
        string actionDescription;
        bool canMergeNestedFolder;
        
        string errorMessage;
        string creatorName;
        Cyrenex.SPMigrator.SKModels.Teams.SPObjectMigrateAs fsObjectMigrateAs;

        public string Id { get; set; }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public Cyrenex.SPMigrator.SKModels.Teams.SKChannel Resource
        {
            get
            {
                return resource;
            }
            set
            {

                resource = value;
                NotifyOfPropertyChange(() => Resource);
            }
        }

        public SlackChannel Conversation
        {
            get
            {
                return conversation;
            }
            set
            {

                conversation = value;
                NotifyOfPropertyChange(() => Conversation);
            }
        }

        public string ChannelInfo { get; set; }
        public string DestName
        {
            get
            {
                return destName;
            }
            set
            {
                destName = value;
                NotifyOfPropertyChange(() => DestName);
            }
        }

        public bool IsDuplicateChannelName
        {
            get
            {
                return isDuplicateChannelName;
            }
            set
            {
                isDuplicateChannelName = value;
                NotifyOfPropertyChange(() => IsDuplicateChannelName);
            }
        }

        public bool IsChannelExist
        {
            get
            {
                return isChannelExist;
            }
            set
            {
                isChannelExist = value;
                NotifyOfPropertyChange(() => IsChannelExist);
            }
        }


        public bool IsValidName
        {
            get
            {
                return isValidName;
            }
            set
            {
                isValidName = value;
                NotifyOfPropertyChange(() => IsValidName);
            }
        }

        public KindOfChannel KindOfChannel
        {
            get => kindOfChannel;
            set
            {
                // Assigning the same kind again does nothing and does not mark the row as changed.
                if (kindOfChannel != value)
                {
                    kindOfChannel = value;
                    // This writes the field directly, so no change notification is raised for
                    // IsKindOfChannelChanged. The flag stays true until something sets the
                    // property back to false.
                    isKindOfChannelChanged = true;
                    NotifyOfPropertyChange(() => KindOfChannel);
                }
            }
        }

        public string TokenUser
        {
            get
            {
                return tokenUser;
            }
            set
            {
                tokenUser = value;
                NotifyOfPropertyChange(() => TokenUser);
            }
        }

        public bool IsKindOfChannelChanged
        {
            get => isKindOfChannelChanged;
            set
            {
                // The guard makes a repeated assignment a no-op, so listeners are only told about
                // a real change.
                if (isKindOfChannelChanged != value)
                {
                    isKindOfChannelChanged = value;
                    NotifyOfPropertyChange(() => IsKindOfChannelChanged);
                }
            }

        }


        public bool CanMigrate
        {
            get
            {
                return canMigrate;
            }
            set
            {
                canMigrate = value;
                NotifyOfPropertyChange(() => CanMigrate);
            }
        }
        public bool CanMigrateFiles
        {
            get
            {
                return canMigrateFiles;
            }
            set
            {
                canMigrateFiles = value;
                NotifyOfPropertyChange(() => CanMigrateFiles);
            }
        }
        public bool CanMigrateConversations
        {
            get
            {
                return canMigrateConversations;
            }
            set
            {
                canMigrateConversations = value;
                // The ConversationsMigrateAs names on the right refer to the enum type, not to the
                // property of the same name. The property's own setter raises its change
                // notification, so listeners see the new enum value before CanMigrateConversations
                // is announced. For example, false maps to Disable.
                ConversationsMigrateAs = value ? ConversationsMigrateAs.Enable : ConversationsMigrateAs.Disable;
                NotifyOfPropertyChange(() => CanMigrateConversations);
            }
        }

        public ConversationsMigrateAs ConversationsMigrateAs
        {
            get { return conversationsMigrateAs; }
            set
            {
                conversationsMigrateAs = value;
                NotifyOfPropertyChange(() => ConversationsMigrateAs);
            }
        }
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public string ActionDescription
        {
            get
            {
                return actionDescription;
            }
            set
            {
                actionDescription = value;
                NotifyOfPropertyChange(() => ActionDescription);
            }
        }

        public bool CanMergeNestedFolder
        {
            get
            {
                return canMergeNestedFolder;
            }
            set
            {
                canMergeNestedFolder = value;
                NotifyOfPropertyChange(() => CanMergeNestedFolder);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }

        public string CreatorName
        {
            get
            {
                return creatorName;
            }
            set
            {

                creatorName = value;
                NotifyOfPropertyChange(() => CreatorName);
            }
        }

        public string CreatorId { get; set; }

        public SlackAuthUser SlackChannelUserData { get; set; }

        public SKModels.Teams.SPObjectMigrateAs FSObjectMigrateAs
        {
            get
            {
                return fsObjectMigrateAs;
            }
            set
            {
                fsObjectMigrateAs = value;
                NotifyOfPropertyChange(() => FSObjectMigrateAs);
            }
        }


        /// <summary>
        /// These options are plain auto-properties with no notification. They are read as set and
        /// are not pushed to bindings when changed later.
        /// </summary>
        public bool CanShowMigratedFromMsg { get; set; }

        public bool IsIncrementalLoadEnabled { get; set; }
        public DateTime MigrationStartDate { get; set; }
        public int NoOfDays { get; set; }

        public bool CanAddNonExistingMembers { get; set; } 
        /// <summary>
        /// None of the setters in this class raise a change for this computed value. A binding to
        /// it is not refreshed when DestName or CanMigrate changes.
        /// </summary>
        public bool IsNotDefaultChannel
        {
            get
            {

                // The comparison passes InvariantCultureIgnoreCase. When EqualInvariant matches
                // DestName to "General", the row reports false whatever CanMigrate is.
                if (DestName.EqualInvariant("General", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                // For any other name the result simply mirrors CanMigrate. For example, DestName
                // "Design" with CanMigrate false gives false.
                return CanMigrate;
            }
        }
    }
}
