using Caliburn.Micro;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Registration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Slack;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackExplorer
{
    /// <summary>
    /// The Slack source step of the channel content wizards: the workspace's channels, each picked
    /// for migration as a whole, or (after opening one channel) that channel's files, picked one by
    /// one. Rolled up into a channel (IsRollUpEnabled) the wizard migrates the picked files into one
    /// Teams channel; otherwise it migrates the picked channels.
    /// </summary>
    public class SlackExplorerViewModel : BaseWidgetScreen
    {
        private readonly SlackConnection _slackConnection;
        private List<ChannelResource> _rawChannels = new List<ChannelResource>();
        private List<SlackFile> _rawFiles = new List<SlackFile>();
        private BindableCollection<object> channelsGrid = new BindableCollection<object>();
        private object selectedChannelsGrid;
        private ChannelResource selectedChannel;
        private bool isRollUpEnabled;
        private string siteUrl;
        private string noItemsBlock;

        public SlackExplorerViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, Guid parentId,
            int nextScreenNumber, SlackConnection slackConnection)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            NextScreenNumber = nextScreenNumber;
            _slackConnection = slackConnection;
            SiteUrl = slackConnection?.WorkSpace?.Name;
        }

        /// <summary>The workspace's channels as the Slack API listed them (public and private).</summary>
        public List<SlackChannel> SlackConversations { get; private set; } = new List<SlackChannel>();

        /// <summary>The rows shown: channels, or the opened channel's files once rolled up.</summary>
        public BindableCollection<object> ChannelsGrid
        {
            get => channelsGrid;
            set { channelsGrid = value; NotifyOfPropertyChange(() => ChannelsGrid); }
        }

        /// <summary>
        /// The row last clicked: a channel is picked or unpicked for migration; a file (rolled up) is
        /// added to or taken out of the picked files.
        /// </summary>
        public object SelectedChannelsGrid
        {
            get => selectedChannelsGrid;
            set
            {
                selectedChannelsGrid = value;
                if (value is ChannelResource channel)
                {
                    channel.IsSelected = !channel.IsSelected;
                }
                else if (value is SlackFile file)
                {
                    if (!SelectedSlackFiles.Remove(file))
                        SelectedSlackFiles.Add(file);
                }
                ResetNextSteps();
                NotifyOfPropertyChange(() => SelectedChannelsGrid);
            }
        }

        /// <summary>The channels picked for migration (channel mode).</summary>
        public IEnumerable<ChannelResource> SelectedSlackChannels => _rawChannels.Where(c => c.IsSelected);

        /// <summary>The files picked in the opened channel (rolled-up mode).</summary>
        public BindableCollection<SlackFile> SelectedSlackFiles { get; } = new BindableCollection<SlackFile>();

        /// <summary>The channel opened to pick files from.</summary>
        public ChannelResource SelectedChannel
        {
            get => selectedChannel;
            set { selectedChannel = value; NotifyOfPropertyChange(() => SelectedChannel); }
        }

        /// <summary>True while a channel is open and its files are shown.</summary>
        public bool IsRollUpEnabled
        {
            get => isRollUpEnabled;
            set { isRollUpEnabled = value; NotifyOfPropertyChange(() => IsRollUpEnabled); NotifyOfPropertyChange(() => CanRollUp); }
        }

        public bool CanRollUp => IsRollUpEnabled;

        /// <summary>Where the explorer is: the workspace, or workspace/channel.</summary>
        public string SiteUrl
        {
            get => siteUrl;
            set { siteUrl = value; NotifyOfPropertyChange(() => SiteUrl); }
        }

        public string NoItemsBlock
        {
            get => noItemsBlock;
            set { noItemsBlock = value; NotifyOfPropertyChange(() => NoItemsBlock); }
        }

        /// <summary>Lists the workspace's channels (the first view).</summary>
        public async Task LoadResources()
        {
            try
            {
                SetBusy(true, "Loading Slack channels...");
                using (var client = new SlackClient(_slackConnection))
                {
                    SlackConversations = await Task.Run(() => client.GetConversations<SlackChannel>("public_channel,private_channel"));
                }
                _rawChannels = SlackConversations.Where(c => !c.IsArchived).OrderBy(c => c.Name).Select(ToChannelResource).ToList();
                ShowChannels();
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = ParentViewModelId, Exception = ex, ExceptionMsg = ex.Message });
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Asks the product's licensed web API for the shared Slack token private channels are read
        /// with. Null when the service refuses (no licence in force) or fails: the wizard then
        /// tells the user and stays on the connection step.
        /// </summary>
        public async Task<SlackToken> GenerateToken()
        {
            try
            {
                var licensingService = IoC.Get<ILicensingService>();
                licensingService.MigrationConfig = MigrationConfig;
                var license = licensingService.LicenseObject();
                var sasToken = MigrationBaseFactory.GetInstance<Services.Connections.IAzureConnectionManager>()?.GetSlackAccessConnection()?.SlackAccessKey;
                using (var apiClient = new APIClient(MigrationConfig))
                {
                    return await Task.Run(() => apiClient.GenerateToken(license, sasToken));
                }
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
                return null;
            }
        }

        /// <summary>Opens a channel (a row double-clicked): its files are listed and can be picked one by one.</summary>
        public async Task OpenChannel(object row)
        {
            if (!(row is ChannelResource channel) || IsRollUpEnabled)
                return;
            try
            {
                SetBusy(true, "Loading files...");
                List<SlackFileInfo> files;
                using (var client = new SlackClient(_slackConnection))
                {
                    files = await Task.Run(() => client.GetFiles(channel.Id));
                }
                SelectedChannel = channel;
                SelectedSlackFiles.Clear();
                _rawFiles = files.Select(f => new SlackFile
                {
                    SlackFileInfo = f,
                    FileType = System.IO.Path.GetExtension(f.Name)?.TrimStart('.'),
                    MimeType = System.Web.MimeMapping.GetMimeMapping(f.Name ?? string.Empty)
                }).ToList();
                IsRollUpEnabled = true;
                SiteUrl = _slackConnection?.WorkSpace?.Name + "/" + channel.Resource.DisplayName;
                ClearSearchText();
                ShowItems();
                ResetNextSteps();
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = ParentViewModelId, Exception = ex, ExceptionMsg = ex.Message });
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>Back from a channel's files to the channel list; the picked files are dropped.</summary>
        public void RollUp()
        {
            IsRollUpEnabled = false;
            SelectedChannel = null;
            SelectedSlackFiles.Clear();
            _rawFiles.Clear();
            SiteUrl = _slackConnection?.WorkSpace?.Name;
            ClearSearchText();
            ShowChannels();
            ResetNextSteps();
        }

        public async void RefreshSlackExplorer()
        {
            ClearSearchText();
            if (IsRollUpEnabled)
            {
                var channel = SelectedChannel;
                IsRollUpEnabled = false;
                await OpenChannel(channel);
            }
            else
            {
                await LoadResources();
            }
        }

        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                SearchText = string.Empty;
                ShowItems();
            }
        }

        /// <summary>Filters the rows shown by name (the text typed in the search box).</summary>
        public void SearchResources()
        {
            ShowItems();
        }

        private void ShowChannels()
        {
            ShowItems();
        }

        private void ShowItems()
        {
            var text = SearchText ?? string.Empty;
            IEnumerable<object> rows = IsRollUpEnabled
                ? _rawFiles.Where(f => (f.SlackFileInfo.Name ?? string.Empty).IndexOf(text, StringComparison.InvariantCultureIgnoreCase) >= 0).Cast<object>()
                : _rawChannels.Where(c => (c.Resource.DisplayName ?? string.Empty).IndexOf(text, StringComparison.InvariantCultureIgnoreCase) >= 0).Cast<object>();
            ChannelsGrid = new BindableCollection<object>(rows);
            HasItems = ChannelsGrid.Count > 0;
            NoItemsBlock = HasItems ? string.Empty : (IsRollUpEnabled ? "No files in this channel" : "No channels found");
        }

        /// <summary>A change of the source picks clears the wizard steps after this one.</summary>
        private void ResetNextSteps()
        {
            EventAggregator.PublishOnUIThread(new Teams.Messages.ResetTeamValuesMessage
            {
                CurrentScreenNumber = NextScreenNumber - 1,
                ViewModelId = ParentViewModelId
            });
        }

        private static ChannelResource ToChannelResource(SlackChannel conversation)
        {
            return new ChannelResource
            {
                Id = conversation.Id,
                Resource = new SKChannel { DisplayName = conversation.Name, Id = conversation.Id },
                Conversation = conversation,
                DestName = conversation.Name,
                KindOfChannel = conversation.IsExternallyShared ? KindOfChannel.Shared :
                    conversation.IsPrivate ? KindOfChannel.Private : KindOfChannel.Public,
                Description = conversation.Purpose
            };
        }
    }
}
