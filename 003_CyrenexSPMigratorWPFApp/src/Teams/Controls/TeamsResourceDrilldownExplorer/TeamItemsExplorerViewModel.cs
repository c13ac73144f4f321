using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.SharePoint;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsResourceDrilldownExplorer
{
    /// <summary>
    /// Drill-down inside one team: first its channels (picking channels moves them as a whole),
    /// then, opening a channel, the files and folders of the channel's folder in the team site's
    /// library (IsInItemsLevel), where rows are picked. RollUp climbs one folder, and from a
    /// channel's own folder back to the channels.
    /// </summary>
    public class TeamItemsExplorerViewModel : BaseWidgetScreen
    {
        private readonly MicrosoftConnection _connection;
        private readonly SKTenantGroup _team;
        private readonly Connection _siteConnection;
        private List<SKChannel> _channels = new List<SKChannel>();
        private IEnumerable bindedItems;
        private string currentUrl;
        private bool isInItemsLevel;

        public IEnumerable BindedItems
        {
            get => bindedItems;
            set { bindedItems = value; NotifyOfPropertyChange(() => BindedItems); }
        }

        /// <summary>The folder shown (server-relative), empty at the channels level.</summary>
        public string CurrentUrl
        {
            get => currentUrl;
            set { currentUrl = value; NotifyOfPropertyChange(() => CurrentUrl); }
        }

        public bool IsInItemsLevel
        {
            get => isInItemsLevel;
            set { isInItemsLevel = value; NotifyOfPropertyChange(() => IsInItemsLevel); }
        }

        public SKChannel SelectedChannel { get; private set; }

        public List<SKChannel> SelectedChannels { get; private set; } = new List<SKChannel>();

        public List<DataRow> SelectedResources { get; private set; } = new List<DataRow>();

        /// <summary>The channel folder's library, once a channel is opened.</summary>
        public SKListOrLibrary CurrentList { get; private set; }

        public SKListViewDetail ViewDetail { get; private set; }

        /// <summary>Reads the team site; built when the explorer opens.</summary>
        public ISPDataProvider SrcContentFactory { get; }

        /// <summary>The row or channel the grid selects: a channel (or its rows) becomes the selection.</summary>
        public object SelectedBindedItems
        {
            get => SelectedChannel;
            set
            {
                if (value is SKChannel channel)
                {
                    SelectedChannel = channel;
                    SelectedChannels = new List<SKChannel> { channel };
                }
                else if (value is DataRowView row)
                {
                    SelectedResources = new List<DataRow> { row.Row };
                }
                NotifyOfPropertyChange(() => SelectedBindedItems);
            }
        }

        public TeamItemsExplorerViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, Guid parentId,
            MicrosoftConnection connection, SKTenantGroup team, Connection siteConnection)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            _connection = connection;
            _team = team;
            _siteConnection = siteConnection;
            SrcContentFactory = SPContentFactory(siteConnection, siteConnection.SiteUrl, migrationBaseFactory);
        }

        /// <summary>Lists the team's channels, with each channel's folder address in the team site.</summary>
        public async Task FetchChannelsAsync()
        {
            try
            {
                SetBusy(true, "Loading channels...");
                using (var teamsProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    _channels = await teamsProvider.GetChannels(_connection, _team.Id, true);
                }
                ShowChannels();
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
            }
            finally
            {
                SetBusy(false);
            }
        }

        private void ShowChannels()
        {
            IsInItemsLevel = false;
            CurrentUrl = string.Empty;
            CurrentList = null;
            ViewDetail = null;
            SelectedResources = new List<DataRow>();
            BindedItems = string.IsNullOrEmpty(SearchText)
                ? _channels
                : _channels.Where(c => (c.DisplayName ?? string.Empty).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)).ToList();
            HasItems = _channels.Count > 0;
        }

        /// <summary>Opens a channel (its folder) or a folder row; a file row stays as it is.</summary>
        public async Task OpenItem(object item)
        {
            if (item is SKChannel channel)
            {
                SelectedChannel = channel;
                SelectedChannels = new List<SKChannel> { channel };
                CurrentList = await ((SPDataProvider)SrcContentFactory).GetListByUrl(channel.Url);
                CurrentUrl = PathOf(channel.Url);
                IsInItemsLevel = true;
                await FetchViewDetailsAndItems();
            }
            else if (item is DataRowView row && Convert.ToString(row.Row["FSObjType"]) == "1")
            {
                CurrentUrl = Convert.ToString(row.Row["FileRef"]);
                await FetchViewDetailsAndItems();
            }
        }

        /// <summary>Reads the library's default view and the rows of the folder shown.</summary>
        public async Task FetchViewDetailsAndItems()
        {
            if (!IsInItemsLevel || CurrentList == null)
                return;
            try
            {
                SetBusy(true, "Loading items...");
                var list = new Resource(SharePointSiteObject.List)
                {
                    ID = CurrentList.Id.ToString(),
                    Name = CurrentList.Title,
                    Url = CurrentList.Url,
                    SiteUrl = _siteConnection.SiteUrl
                };
                ViewDetail = await Task.Run(() => SrcContentFactory.GetListView(list));
                var rows = await Task.Run(() => SrcContentFactory.GetListItems(list, CurrentUrl, ViewDetail));
                BindedItems = rows?.DefaultView;
                HasItems = rows != null && rows.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
            }
            finally
            {
                SelectedResources = new List<DataRow>();
                SetBusy(false);
            }
        }

        /// <summary>One folder up; from the channel's own folder, back to the channels.</summary>
        public async Task RollUp()
        {
            if (!IsInItemsLevel)
                return;
            string channelFolder = PathOf(SelectedChannel?.Url ?? string.Empty).TrimEnd('/');
            string current = (CurrentUrl ?? string.Empty).TrimEnd('/');
            if (current.Length <= channelFolder.Length)
            {
                ShowChannels();
                return;
            }
            CurrentUrl = current.Substring(0, current.LastIndexOf('/'));
            await FetchViewDetailsAndItems();
        }

        /// <summary>The server-relative path of an address ("https://host/sites/a/b" gives "/sites/a/b").</summary>
        private static string PathOf(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? Uri.UnescapeDataString(uri.AbsolutePath) : url;
        }

        public async Task RefreshCollection()
        {
            if (IsInItemsLevel)
                await FetchViewDetailsAndItems();
            else
                await FetchChannelsAsync();
        }
    }
}
