/*
 * Backs a dialog where the user picks which channels of a source team to migrate, renames them and
 * sets options for each channel. FetchChannelsAsync fills Channels from a passed-in list or from
 * the source tenant, keeps an unfiltered copy in _rawChannels, and then checks names against each
 * other and against the destination team's channels. Check-box handlers either push a bulk choice
 * to every shown channel or recompute the select-all flags, and the shared _isInProcess flag stops
 * one update from starting another. A 600 ms timer delays searching, and Save or Close ends the
 * dialog with a CloseAddDialogMessage.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using TeamsResource = Cyrenex.SPMigrator.SKModels.Teams.TeamsResource;
using System.Timers;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer
{
    public class ChannelConfigurationViewModel : BaseWidgetScreen
    {
        /// <summary>
        /// Collection the view shows. It is replaced on load and on every search, so after a search
        /// it holds only the matching channels.
        /// </summary>
        private BindableCollection<ChannelResource> channels;
        /// <summary>
        /// Unfiltered list from the last load, and every search filters from here. Both lists hold
        /// the same objects, so checkbox and name edits survive a search.
        /// </summary>
        private List<ChannelResource> _rawChannels = new List<ChannelResource>();
        /// <summary>
        /// Delay timer for search input; see SearchTextChanged.
        /// </summary>
        private Timer delayTimer;
        /// <summary>
        /// Set once the Elapsed handler has been attached, so later searches don't subscribe it a
        /// second time.
        /// </summary>
        private bool _isFirstTimeSearched;

        public BindableCollection<ChannelResource> Channels
        {
            get { return channels; }
            set { channels = value; NotifyOfPropertyChange(() => Channels); }
        }

        private string searchText;
        MicrosoftConnection _microsoftConnection;

        public string SearchText
        {
            get { return searchText; }
            set { searchText = value; NotifyOfPropertyChange(() => SearchText); }
        }
        public string TeamName { get; set; }

        private bool isContentMigration;
        public bool IsContentMigration
        {
            get { return isContentMigration; }
            set { isContentMigration = value; NotifyOfPropertyChange(() => IsContentMigration); }
        }

        private bool isAnyChannelSelected;
        public bool IsAnyChannelSelected
        {
            get { return isAnyChannelSelected; }
            set { isAnyChannelSelected = value; NotifyOfPropertyChange(() => IsAnyChannelSelected); }
        }


        private bool isAnyErrorAvailable;
        public bool IsAnyErrorAvailable
        {
            get { return isAnyErrorAvailable; }
            set { isAnyErrorAvailable = value; NotifyOfPropertyChange(() => IsAnyErrorAvailable); }
        }

        private object selectedPrivacyLvl = null;
        public object SelectedPrivacyLvl
        {
            get { return selectedPrivacyLvl; }
            set
            {
                selectedPrivacyLvl = value;
                // Applies the chosen privacy level to the channels in Channels. After a search
                // that is only the filtered subset, not every channel in _rawChannels.
                if (value != null) PrivacyLevelFilterSelectionChanged((KindOfChannel)value);
                NotifyOfPropertyChange(() => SelectedPrivacyLvl);
            }
        }

        private object selectedConversationMigrateAs;
        public object SelectedConversationMigrateAs
        {
            get { return selectedConversationMigrateAs; }
            set
            {
                selectedConversationMigrateAs = value;
                // Like the privacy filter, this overwrites ConversationsMigrateAs only on the
                // channels currently shown.
                if (value != null) ConversationFilterSelectionChanged((ConversationsMigrateAs)value);
                NotifyOfPropertyChange(() => SelectedConversationMigrateAs);
            }
        }

        private bool migrateAllChecked;
        public bool MigrateAllChecked
        {
            get { return migrateAllChecked; }
            set { migrateAllChecked = value; NotifyOfPropertyChange(() => MigrateAllChecked); }
        }

        private bool selectAllNestedFolders;
        public bool SelectAllNestedFolders
        {
            get { return selectAllNestedFolders; }
            set { selectAllNestedFolders = value; NotifyOfPropertyChange(() => SelectAllNestedFolders); }
        }

        private bool selectAllMigrateFiles;
        public bool SelectAllMigrateFiles
        {
            get { return selectAllMigrateFiles; }
            set { selectAllMigrateFiles = value; NotifyOfPropertyChange(() => SelectAllMigrateFiles); }
        }

        /// <summary>
        /// While this is true, MigrateAllFilter and the Migrate*Checked handlers return without
        /// doing anything. Flags raised during one guarded update therefore don't run another one.
        /// </summary>
        private bool _isInProcess;
        /// <summary>
        /// Channels of the destination team, fetched once by FetchDestChannels and reused for
        /// duplicate-name checks. It stays null until that fetch succeeds.
        /// </summary>
        private List<ChannelResource> _destChannelResources;


        public ChannelConfigurationViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, Guid parentId, MicrosoftConnection microsoftUser, bool isContentMigration = false) : base(eventAggregator, migrationBaseFactory, parentId)
        {
            // Search runs only after 600 ms without another call to SearchTextChanged.
            delayTimer = new Timer(600);
            _microsoftConnection = microsoftUser;
            // True only when the configured migration module is TeamsToPublicFolder.
            IsContentMigration = MigrationConfig.MigrationModule == MigrationModule.TeamsToPublicFolder;
            Channels = new BindableCollection<ChannelResource>();
        }
        /// <summary>
        /// A null or empty channels list means the channels are loaded from the source team through
        /// the first source Microsoft connection. Otherwise the given ChannelResource objects are
        /// reused and only their action text is refreshed. Errors are logged and not rethrown.
        /// </summary>
        public async Task FetchChannelsAsync(string teamId, List<ChannelResource> channels, string destTeamId)
        {
            try
            {
                if (channels == null || channels.Count == 0)
                {
                    using (ITeamsDataProvider teamProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                    {
                        Channels = new BindableCollection<ChannelResource>((await teamProvider.GetChannels(MigrationConfig.SourceConnection.MicrosoftConnections.FirstOrDefault(), teamId)).Select(s => CreateChannelResource(s)));
                        _rawChannels = Channels.ToList();
                    }
                }
                else
                {
                    Channels = new BindableCollection<ChannelResource>(channels);
                    foreach (ChannelResource channel in Channels)
                    {
                        UpdateActionMessage(channel);
                    }
                    _rawChannels = Channels.ToList();
                }

                // ValidateChannels is async void and is not awaited. When destTeamId is given, the
                // destination lookup and the duplicate flags can therefore finish after this
                // method has returned.
                ValidateChannels(destTeamId);
                SetMigrateAllChecked();
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                // Runs after a failure too. Channels starts as an empty collection in the
                // constructor, so a failed first load leaves HasItems false.
                HasItems = Channels.Count > 0;
            }
        }

        /// <summary>
        /// Writes the level to each channel but does not rebuild ActionDescription. The text
        /// changes only on the next UpdateActionMessage call for that channel.
        /// </summary>
        private void PrivacyLevelFilterSelectionChanged(KindOfChannel kindOfChannel)
        {
            foreach (ChannelResource channel in Channels)
            {
                channel.KindOfChannel = kindOfChannel;
            }
        }

        private void ConversationFilterSelectionChanged(ConversationsMigrateAs conversationsMigrateAs)
        {
            foreach (ChannelResource channel in Channels)
            {
                channel.ConversationsMigrateAs = conversationsMigrateAs;
            }
        }

        /// <summary>
        /// Each select-all flag becomes true only if every channel has the matching option set. For
        /// example, two of three channels with CanMigrate gives MigrateAllChecked false. A null or
        /// empty Channels leaves the flags unchanged.
        /// </summary>
        private void SetMigrateAllChecked()
        {
            if (Channels?.Count > 0)
            {
                // Raised here so that setting these properties does not run the bulk handlers.
                _isInProcess = true;
                MigrateAllChecked = Channels.All(s => s.CanMigrate);
                SelectAllMigrateFiles = Channels.All(s => s.CanMigrateFiles);
                SelectAllNestedFolders = Channels.All(s => s.CanMergeNestedFolder);
                _isInProcess = false;
            }
        }

        /// <summary>
        /// Sets CanMigrate on every shown channel and rebuilds each description. Nothing happens
        /// while another guarded update is running.
        /// </summary>
        public void MigrateAllFilter(bool canMigrate)
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                foreach (ChannelResource channel in Channels)
                {
                    channel.CanMigrate = canMigrate;
                    UpdateActionMessage(channel);
                }
                _isInProcess = false;
            }
        }

        /// <summary>
        /// Same pattern as MigrateAllFilter, applied to CanMergeNestedFolder.
        /// </summary>
        public void MigrateAllNestedFoldersChecked(bool isChecked)
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                foreach (ChannelResource channel in Channels)
                {
                    channel.CanMergeNestedFolder = isChecked;
                    UpdateActionMessage(channel);
                }
                _isInProcess = false;
            }
        }

        /// <summary>
        /// Same pattern as MigrateAllFilter, applied to CanMigrateFiles.
        /// </summary>
        public void MigrateAllFilesChecked(bool isChecked)
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                foreach (ChannelResource channel in Channels)
                {
                    channel.CanMigrateFiles = isChecked;
                    UpdateActionMessage(channel);
                }
                _isInProcess = false;
            }
        }

        /// <summary>
        /// Handles the migrate box of one channel. The select-all flag becomes true only when the
        /// box was checked and every channel can now migrate.
        /// </summary>
        public void MigrateChecked(ChannelResource channelResource, bool isChecked)
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                MigrateAllChecked = isChecked && Channels.All(s => s.CanMigrate);
                // No destination id is passed here, so destination names come from the cached
                // _destChannelResources, if any.
                ValidateChannels();
                // A channel left out of the migration is no longer reported as a duplicate.
                if (!channelResource.CanMigrate)
                {
                    channelResource.IsDuplicateChannelName = false;
                }
                UpdateActionMessage(channelResource);
                _isInProcess = false;
            }
        }

        public void MigrateFilesChecked(ChannelResource channelResource, bool isChecked)
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                // Unchecking always clears the select-all flag. Checking sets it only if every
                // channel now migrates files.
                SelectAllMigrateFiles = isChecked ? Channels.All(s => s.CanMigrateFiles) : false;
                _isInProcess = false;
                UpdateActionMessage(channelResource);
            }
        }

        public void MigrateNestedFoldersChecked(ChannelResource channelResource, bool isChecked)
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                // Same rule for nested folders: the flag is true only after a check, and only when
                // all channels have CanMergeNestedFolder.
                SelectAllNestedFolders = isChecked ? Channels.All(s => s.CanMergeNestedFolder) : false;
                _isInProcess = false;
                UpdateActionMessage(channelResource);
            }
        }

        /// <summary>
        /// Sets IsDuplicateChannelName and IsValidName on each shown channel. When destTeamId is
        /// given, it loads the destination channels first.
        /// </summary>
        private async void ValidateChannels(string destTeamId = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(destTeamId)) await FetchDestChannels(destTeamId);
                foreach (ChannelResource channel in Channels)
                {
                    try
                    {
                        // A name is a duplicate when another shown channel has the same DestName
                        // or a destination channel already uses it. The count includes the channel
                        // itself, hence > 1. Example: two channels both named General are both
                        // flagged.
                        channel.IsDuplicateChannelName = Channels.Where(s => s.DestName.EqualInvariant(channel.DestName)).Count() > 1 ||
                            (_destChannelResources?.Count > 0 && (_destChannelResources.Any(s => s.DestName.EqualInvariant(channel.DestName))));
                        channel.IsValidName = IsValidName(channel);
                    }
                    catch (Exception ex)
                    {
                        // If the checks throw, for example on a null DestName, the channel gets
                        // both flags set to true and the loop goes on.
                        channel.IsValidName = channel.IsDuplicateChannelName = true;
                        MigrationConfig.Logger.LogException(ex, "");
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Only the first successful call queries the destination team, through the first
        /// destination Microsoft connection. Later calls keep the cached list, even when they pass
        /// another teamID.
        /// </summary>
        public async Task FetchDestChannels(string teamID)
        {
            try
            {
                if (_destChannelResources == null)
                {
                    using (ITeamsDataProvider teamProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                    {
                        _destChannelResources = new List<ChannelResource>((await teamProvider.GetChannels(MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault(), teamID)).Select(s => CreateChannelResource(s)));
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Leading spaces are trimmed first. The name must then be non-empty, contain none of
        /// TeamsConstant.ChannelBlockedCharacters, be at most 64 characters, not start with '_' or
        /// '.', and not end with '.'. Example: '  .Sales' trims to '.Sales' and fails; 'Sales.'
        /// fails on its last dot.
        /// </summary>
        public bool IsValidName(ChannelResource channel)
        {
            string name = channel.DestName.TrimStart();
            if (string.IsNullOrEmpty(name))
                return false;
            else
                return !TeamsConstant.ChannelBlockedCharacters.Any(s => name.Contains(s)) && name.Length <= 64 && !name.StartsWith("_") && !name.StartsWith(".") && !name.EndsWith(".");
        }

        /// <summary>
        /// A rename can create or remove a clash with another channel, so duplicate flags are
        /// recomputed for every shown channel. Validity and action text are updated only for the
        /// edited one.
        /// </summary>
        public void OnDestNameTextChanged(ChannelResource channelResource)
        {
            foreach (ChannelResource channel in Channels)
            {
                channel.IsDuplicateChannelName = Channels.Where(s => s.DestName.EqualInvariant(channel.DestName)).Count() > 1 ||
                            (_destChannelResources?.Count > 0 && (_destChannelResources.Any(s => s.DestName.EqualInvariant(channel.DestName))));
            }
            channelResource.IsValidName = IsValidName(channelResource);
            UpdateActionMessage(channelResource);
        }

        protected void SetBusy(bool isBusy)
        {
            // Tags the busy state with the parent view model's id so that view can react to it.
            EventAggregator.PublishOnUIThread(new BusyMessage() { ViewModelId = ParentViewModelId, IsBusy = isBusy });
        }

        /// <summary>
        /// The later search reads SearchText, not the text argument. The first call starts the
        /// timer, and a call while it is running restarts the 600 ms countdown. With keystrokes 200
        /// ms apart, the search runs once, 600 ms after the last one.
        /// </summary>
        public void SearchTextChanged(string text)
        {
            if (!_isFirstTimeSearched)
            {
                delayTimer.Elapsed += DelayTimer_Elapsed;
                _isFirstTimeSearched = true;
            }
            if (!delayTimer.Enabled)
            {
                delayTimer.Enabled = true;
            }
            else
            {
                // Turning the timer off and on again restarts its interval, and AutoReset false
                // makes it fire only once.
                delayTimer.AutoReset = false;
                delayTimer.Enabled = false;
                delayTimer.Enabled = true;
            }
        }

        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first, so one pause in typing leads to a single search.
            delayTimer.Enabled = false;
            SearchResources();
        }

        /// <summary>
        /// With search text, Channels is rebuilt from _rawChannels, keeping channels whose source
        /// display name or DestName contains the text, ignoring case. With empty text, all channels
        /// are shown. Example: 'gen' matches a channel shown as General and one renamed to Agenda.
        /// </summary>
        public void SearchResources()
        {
            try
            {
                delayTimer.Enabled = false;
                if (!string.IsNullOrEmpty(SearchText))
                {
                    Channels = new BindableCollection<ChannelResource>(_rawChannels.Where(c => (c.Resource != null && !string.IsNullOrEmpty(c.Resource.DisplayName) && (c.Resource.DisplayName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)))
                                 || (!string.IsNullOrEmpty(c.DestName) && c.DestName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))));
                }
                else
                {
                    Channels = new BindableCollection<ChannelResource>(_rawChannels);
                }
                HasItems = Channels.Count > 0;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Builds ActionDescription from CanMigrate, the names, the privacy level and the content
        /// options. A null argument is ignored, and channels that are not selected get a skip
        /// message.
        /// </summary>
        public void UpdateActionMessage(ChannelResource channelResource)
        {
            if (channelResource != null)
            {
                if (channelResource != null && channelResource.CanMigrate)
                {
                    string actionDesc = "Migrate “" + channelResource.Resource.DisplayName + "” channel to the destination team as “" + channelResource.DestName + "” channel with privacy level as “" + channelResource.KindOfChannel.ToString().ToLower() + "”.";
                    // When the source and destination names match, the privacy level stays
                    // lower-cased from the line above. Otherwise the sentence is rebuilt with the
                    // enum name as it is.
                    actionDesc = channelResource.Resource.DisplayName == channelResource.DestName ? actionDesc : "Migrate “" + channelResource.Resource.DisplayName + "” channel to the destination team as “" + channelResource.DestName + "” channel with privacy level as “" + channelResource.KindOfChannel.ToString() + "”.";
                    // These checks are independent, so several phrases can be appended. With files
                    // on, conversations off and nested merge on, both the "but do not migrate its
                    // conversations" text and the "flattening the folder hierarchy" text are
                    // added.
                    if (!channelResource.CanMigrateFiles && !channelResource.CanMigrateConversations)
                    {
                        actionDesc += " Do not migrate its files, folders, and conversations";
                    }
                    if (channelResource.CanMigrateFiles && channelResource.CanMigrateConversations && channelResource.CanMergeNestedFolder)
                    {
                        actionDesc += " Migrate files by flattening the folder hierarchy and migrate conversations also.";
                    }
                    if (channelResource.CanMigrateFiles && channelResource.CanMigrateConversations && !channelResource.CanMergeNestedFolder)
                    {
                        actionDesc += " Migrate its files, folders";
                    }
                    if (!channelResource.CanMigrateFiles && channelResource.CanMigrateConversations)
                    {
                        actionDesc += " Do not migrate its files, folders";
                    }
                    if (channelResource.CanMigrateFiles && !channelResource.CanMigrateConversations)
                    {
                        actionDesc += " Migrate its files, folders but do not migrate its conversations";
                    }
                    if (channelResource.CanMigrateFiles && !channelResource.CanMigrateConversations && channelResource.CanMergeNestedFolder)
                    {
                        actionDesc += " Do not migrate its conversations and migrate the files by flattening the folder hierarchy";
                    }
                    // The conversation format is appended whenever conversations are enabled,
                    // after any phrase added above.
                    if (channelResource.CanMigrateConversations)
                    {
                        if (channelResource.ConversationsMigrateAs == ConversationsMigrateAs.Both)
                        {
                            actionDesc += " and migrate its conversations as Post & HTML Page";
                        }
                        if (channelResource.ConversationsMigrateAs == ConversationsMigrateAs.None)
                        {
                            actionDesc += " and do not migrate its conversations";
                        }
                        if (channelResource.ConversationsMigrateAs == ConversationsMigrateAs.Html)
                        {
                            actionDesc += " and migrate its conversations as HTML Page";
                        }
                        if (channelResource.ConversationsMigrateAs == ConversationsMigrateAs.Post)
                        {
                            actionDesc += " and migrate its conversations as Post";
                        }
                    }
                    channelResource.ActionDescription = actionDesc;
                }
                else
                {
                    channelResource.ActionDescription = "Skip the Channel “" + (channelResource?.Resource?.DisplayName ?? string.Empty) + "” from the migration";
                }
            }
        }

        /// <summary>
        /// Wraps a fetched channel with DestName and privacy level taken from the source channel,
        /// then fills in its description.
        /// </summary>
        private ChannelResource CreateChannelResource(SKChannel channel)
        {
            ChannelResource resource = new ChannelResource() { Resource = channel, DestName = channel.DisplayName, KindOfChannel = channel.KindOfChannel };
            UpdateActionMessage(resource);
            return resource;
        }

        /// <summary>
        /// The dialog closes only when at least one channel is selected and every selected channel
        /// has a valid name. Otherwise only the flags the view can show are set.
        /// IsDuplicateChannelName is not consulted here.
        /// </summary>
        public void Save()
        {
            var selectedChannels = Channels.Where(s=>s.CanMigrate);
            IsAnyChannelSelected = selectedChannels.Count() > 0;
            if(IsAnyChannelSelected)
            {                
                IsAnyErrorAvailable = selectedChannels.Any(s => !s.IsValidName);
                if (!IsAnyErrorAvailable)
                    EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentViewModelId, typeof(ChannelConfigurationViewModel), false));
            }
        }

        /// <summary>
        /// Publishes the same message as Save but with the last argument true, and runs no checks.
        /// </summary>
        public void Close()
        {
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentViewModelId, typeof(ChannelConfigurationViewModel), true));
        }
    }
}
