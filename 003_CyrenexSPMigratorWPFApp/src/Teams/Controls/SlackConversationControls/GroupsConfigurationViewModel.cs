/*
 * Builds one configuration row per picked Slack chat and gives each a review line saying what the
 * migration will do with it. The review lines compare each row's destination topic against
 * DestinationChats, which starts empty, so FetchDestinationChats should finish before LoadGroups
 * for the lines to show merges. ConfigurationChanged refreshes one row's line after an edit.
 * NavigateToNextScreen refreshes every line, then asks the parent wizard to move on.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.UserMappings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConversationControls
{
    /// <summary>
    /// The chats configuration step of the Slack conversations wizard (and of its scheduled
    /// settings): each picked chat with the Teams chat it goes into, checked against the chats the
    /// destination tenant already has (a group chat of the same topic is merged into).
    /// </summary>
    public class GroupsConfigurationViewModel : BaseWidgetScreen
    {
        private readonly SlackConnection _slackConnection;
        /// <summary>
        /// Replaced as a whole by LoadGroups, so bindings are notified through the property setter.
        /// </summary>
        private BindableCollection<SlackChatConfigurationViewModel> grpsConversations = new BindableCollection<SlackChatConfigurationViewModel>();

        public GroupsConfigurationViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, Guid parentId,
            ISPDataProvider sourceContent, ISPDataProvider destinationContent, int nextScreenNumber, SlackConnection slackConnection)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            SourceContent = sourceContent;
            DestinationContent = destinationContent;
            NextScreenNumber = nextScreenNumber;
            _slackConnection = slackConnection;
        }

        public ISPDataProvider SourceContent { get; }
        public ISPDataProvider DestinationContent { get; }

        /// <summary>The picked chats, each with its destination.</summary>
        public BindableCollection<SlackChatConfigurationViewModel> GrpsConversations
        {
            get => grpsConversations;
            set { grpsConversations = value; NotifyOfPropertyChange(() => GrpsConversations); }
        }

        /// <summary>The chats the destination tenant already has.</summary>
        public List<SKChat> DestinationChats { get; private set; } = new List<SKChat>();

        /// <summary>The user mappings edited within this step, when it has its own; null otherwise.</summary>
        public TeamsUsersGroupsMappingsViewModel UsersGrpsMappingDialogView { get; set; }

        /// <summary>Reads the destination tenant's chats (Graph /chats) through the wizard's Microsoft 365 connection.</summary>
        public async Task FetchDestinationChats()
        {
            try
            {
                SetBusy(true, "Loading Teams chats...");
                // Only the first Microsoft 365 connection is used. Without one the method returns
                // early, DestinationChats keeps its previous contents, and the finally block still
                // clears the busy state.
                var connection = MigrationConfig?.DestinationConnection?.MicrosoftConnections?.FirstOrDefault();
                if (connection == null)
                    return;
                using (var client = new GraphBaseClient(connection, MigrationConfig))
                {
                    // Replaces the whole list. Graph reports chatType as "oneOnOne", "group" or
                    // "meeting"; only "oneOnOne" maps to OneOnOne, and every other value, meetings
                    // included, counts as a group chat.
                    DestinationChats = (await client.GetCollectionAsync("chats")).Select(c => new SKChat
                    {
                        Id = (string)c["id"],
                        Topic = (string)c["topic"],
                        ChatType = (string)c["chatType"] == "oneOnOne" ? ChatType.OneOnOne : ChatType.GroupChat
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
                // The failure goes to the parent wizard's view model, and DestinationChats keeps
                // what it held before the call.
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = ParentViewModelId, Exception = ex, ExceptionMsg = ex.Message });
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>One row per picked chat, each going to the Teams chat named after it.</summary>
        public void LoadGroups(List<SlackConversationViewModel> conversations)
        {
            // A null list is treated as empty, which leaves no rows and sets HasItems to false.
            var rows = (conversations ?? new List<SlackConversationViewModel>()).Select(c =>
            {
                // DestName starts as the Slack name, so a chat goes to a same-named Teams chat
                // unless the user edits it. CanMigrateAsGroupChat keeps its default of false.
                var row = new SlackChatConfigurationViewModel
                {
                    Id = c.Id,
                    Name = c.Name,
                    IsIM = c.IsIM,
                    IsMPIM = c.IsMPIM,
                    DestName = c.Name,
                    CanMigrate = c.CanMigrate,
                    CanMigrateFiles = c.CanMigrateFiles,
                    CanMigrateConversations = c.CanMigrateConversations
                };
                row.ActionDescription = DescribeAction(row);
                return row;
            }).ToList();
            GrpsConversations = new BindableCollection<SlackChatConfigurationViewModel>(rows);
            HasItems = rows.Count > 0;
        }

        /// <summary>A row's option changed: its review line follows.</summary>
        public void ConfigurationChanged(SlackChatConfigurationViewModel row)
        {
            if (row != null)
                row.ActionDescription = DescribeAction(row);
        }

        public void NavigateToNextScreen()
        {
            // Recomputed here so the lines reflect edits made without ConfigurationChanged and any
            // chats fetched after LoadGroups.
            foreach (var row in GrpsConversations)
                row.ActionDescription = DescribeAction(row);
            EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
        }

        /// <summary>
        /// The checks run in order, so the first match wins. For example, a row with CanMigrate
        /// false reads "skipped" even if it is a direct chat. A direct chat not marked
        /// CanMigrateAsGroupChat reads "one-on-one". A row named "design" with DestName "Design
        /// Team", when a chat of that topic exists, reads "merged into the existing group chat
        /// 'Design Team'".
        /// </summary>
        private string DescribeAction(SlackChatConfigurationViewModel row)
        {
            if (!row.CanMigrate)
                return $"'{row.Name}' is skipped";
            if (row.IsIM && !row.CanMigrateAsGroupChat)
                return $"'{row.Name}' is migrated into a one-on-one chat";
            // Only topics are compared, not chat types. A DestName edited to match an existing
            // topic switches the line from "new" to "merged".
            var existing = DestinationChats.Any(d => d.Topic.EqualInvariant(row.DestName));
            return existing
                ? $"'{row.Name}' is merged into the existing group chat '{row.DestName}'"
                : $"'{row.Name}' is migrated into a new group chat '{row.DestName}'";
        }
    }
}
