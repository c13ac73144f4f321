using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsResourceDrilldownExplorer;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamResourceExplorer
{
    /// <summary>
    /// The content wizards' team step: the connection's teams (filtered by the search text), and,
    /// for the team picked, its channels and items (TeamItemsExplorerViewModel). Picking a team
    /// points the wizard's source or target connection (by Position) at the team's site.
    /// </summary>
    public class TeamResourceExplorerViewModel : BaseWidgetScreen
    {
        private readonly MicrosoftConnection _connection;
        private readonly ExplorerPosition _position;
        private readonly bool _isContentMigration;
        private BindableCollection<SKTenantGroup> teams = new BindableCollection<SKTenantGroup>();
        private SKTenantGroup selectedTeam;
        private TeamItemsExplorerViewModel teamItemsExplorerViewModel;
        private Visibility nextWarningMsgVisibility = Visibility.Collapsed;

        public string Title { get; set; }

        public string ScreenDescription { get; set; }

        public bool AllowMultiResourceSelection { get; set; } = true;

        /// <summary>Whole channels were picked in the source (so only a target team is chosen here).</summary>
        public bool IsChannelSelectedInSource { get; set; }

        public Visibility NextWarningMsgVisibility
        {
            get => nextWarningMsgVisibility;
            set { nextWarningMsgVisibility = value; NotifyOfPropertyChange(() => NextWarningMsgVisibility); }
        }

        public BindableCollection<SKTenantGroup> Teams
        {
            get => teams;
            set { teams = value; NotifyOfPropertyChange(() => Teams); NotifyOfPropertyChange(() => TeamsGrid); }
        }

        /// <summary>The view's team grid (TeamsGrid) shows Teams.</summary>
        public BindableCollection<SKTenantGroup> TeamsGrid => Teams;

        public SKTenantGroup SelectedTeam
        {
            get => selectedTeam;
            set { selectedTeam = value; NotifyOfPropertyChange(() => SelectedTeam); }
        }

        /// <summary>The team grid's selection: a new team opens its channels.</summary>
        public SKTenantGroup SelectedTeamsGrid
        {
            get => SelectedTeam;
            set
            {
                if (value != null && value != SelectedTeam)
                    _ = OpenTeamAsync(value);
            }
        }

        /// <summary>
        /// The teams picked in the grid: every one where AllowMultiResourceSelection is set (the
        /// Teams to Teams step moves them all), else the one picked last.
        /// </summary>
        public List<SKTenantGroup> SelectedTeams { get; private set; } = new List<SKTenantGroup>();

        /// <summary>The grid's selection changed.</summary>
        public void OnTeamsSelected(System.Collections.IList selectedItems)
        {
            var picked = selectedItems?.Cast<SKTenantGroup>().ToList() ?? new List<SKTenantGroup>();
            SelectedTeams = AllowMultiResourceSelection ? picked : picked.Take(1).ToList();
            // The wizard's later steps were made for the teams picked before (a team added to the
            // selection leaves SelectedTeam as it was).
            EventAggregator.PublishOnUIThread(new Messages.ResetTeamValuesMessage { CurrentScreenNumber = NextScreenNumber - 1, ViewModelId = ParentViewModelId });
        }

        /// <summary>The picked team's site; filled by FetchAndFillConnection.</summary>
        public string SiteUrl { get; set; }

        public TeamItemsExplorerViewModel TeamItemsExplorerViewModel
        {
            get => teamItemsExplorerViewModel;
            set { teamItemsExplorerViewModel = value; NotifyOfPropertyChange(() => TeamItemsExplorerViewModel); }
        }

        public TeamResourceExplorerViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, ExplorerPosition position,
            Guid parentId, MicrosoftConnection connection, int nextScreenNumber, bool isContentMigration)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            _position = position;
            _connection = connection;
            _isContentMigration = isContentMigration;
            NextScreenNumber = nextScreenNumber;
        }

        /// <summary>The connection's teams whose name holds the search text (all when it is empty), by name.</summary>
        public async Task FetchTeamsAsync()
        {
            try
            {
                SetBusy(true, "Loading teams...");
                using (var teamsProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    var groups = await teamsProvider.GetGroups(_connection);
                    Teams = new BindableCollection<SKTenantGroup>(groups
                        .Where(g => string.IsNullOrEmpty(SearchText) || (g.DisplayName ?? string.Empty).Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                        .OrderBy(g => g.DisplayName));
                }
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
            }
            finally
            {
                HasItems = Teams.Count > 0;
                SetBusy(false);
            }
        }

        private async Task OpenTeamAsync(SKTenantGroup team)
        {
            SelectedTeam = team;
            NotifyOfPropertyChange(() => SelectedTeamsGrid);
            // The wizard's later steps were made for the team picked before.
            EventAggregator.PublishOnUIThread(new Messages.ResetTeamValuesMessage { CurrentScreenNumber = NextScreenNumber - 1, ViewModelId = ParentViewModelId });
            if (!_isContentMigration)
                return;
            await FetchAndFillConnection(true);
            TeamItemsExplorerViewModel = new TeamItemsExplorerViewModel(EventAggregator, MigrationBaseFactory, ParentViewModelId, _connection, team,
                _position == ExplorerPosition.Source ? MigrationConfig.SourceConnection : MigrationConfig.DestinationConnection);
            await TeamItemsExplorerViewModel.FetchChannelsAsync();
        }

        /// <summary>
        /// Points the wizard's source or target connection at the picked team's site (its address
        /// from Graph). refresh false keeps an address already read for this team.
        /// </summary>
        public async Task FetchAndFillConnection(bool refresh)
        {
            if (SelectedTeam == null)
                return;
            if (refresh || string.IsNullOrEmpty(SiteUrl))
            {
                using (var teamsProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    SiteUrl = await teamsProvider.GetSiteUrl(_connection, SelectedTeam.Id);
                }
            }
            var connection = _position == ExplorerPosition.Source ? MigrationConfig.SourceConnection : MigrationConfig.DestinationConnection;
            if (connection == null)
            {
                connection = new Connection { MicrosoftConnections = new List<MicrosoftConnection> { _connection }, AuthenticationType = _connection.AuthenticationType };
                if (_position == ExplorerPosition.Source)
                    MigrationConfig.SourceConnection = connection;
                else
                    MigrationConfig.DestinationConnection = connection;
            }
            connection.SiteUrl = connection.RootSiteUrl = SiteUrl;
            connection.Domain = SKHelper.GetDomianUrl(SiteUrl);
            connection.SiteName = SelectedTeam.DisplayName;
        }

        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
                SearchText = string.Empty;
        }

        /// <summary>Moves on once a team is picked (and, opening a channel, an item or a channel).</summary>
        public void NavigateToNextScreen()
        {
            HasErrors = SelectedTeam == null;
            if (!HasErrors)
                EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
        }

        public void NavigateToNextScreen(bool isPrevious)
        {
            EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber - 2, ViewModelId = ParentViewModelId });
        }
    }
}
