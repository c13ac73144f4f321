/*
 * Backs the screen where the user reviews the teams chosen for migration and edits each team's
 * destination name, group alias, privacy and channel settings before moving on. One Initailize
 * overload builds a TeamResourceViewModel per source group or saved configuration, keeps a full
 * copy in _rawTeams and validates the aliases on a background thread. Validation compares aliases
 * against _destGoupAliases, so FetchDestinationTeamsAsync has to finish first or no team is
 * reported as already existing. A non-empty Header marks a copy within a single tenant, which
 * turns on the "merged with itself" check. Search is debounced by a timer and filters _rawTeams
 * into Teams, while _isInProcess stops the select-all and per-team checkbox handlers from
 * re-entering each other.
 */
using Autofac.Features.OwnedInstances;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Task = System.Threading.Tasks.Task;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer
{
    public class TeamsConfigurationViewModel : BaseWidgetScreen, IHandle<CloseAddDialogMessage>
    {
        /// <summary>
        /// Collection bound to the view; search replaces it with a filtered subset of _rawTeams, so
        /// it can hold fewer teams than were loaded.
        /// </summary>
        private BindableCollection<TeamResourceViewModel> teams = new BindableCollection<TeamResourceViewModel>();
        /// <summary>
        /// Unfiltered list that search rebuilds Teams from; permission checks remove teams from it
        /// as well as from the view.
        /// </summary>
        private List<TeamResourceViewModel> _rawTeams = new List<TeamResourceViewModel>();
        /// <summary>
        /// Debounce timer for the search box; the interval is 600 ms.
        /// </summary>
        private System.Timers.Timer delayTimer;
        /// <summary>
        /// Makes sure the Elapsed handler is attached only once, on the first keystroke.
        /// </summary>
        private bool _isFirstTimeSearched;
        private Visibility channelConfigurationVisibilty = Visibility.Collapsed;
        private bool _isContentMigration;
        private MicrosoftConnection _sourceConnection;
        private MicrosoftConnection _targetConnection;
        private ChannelConfigurationViewModel channelConfigurationViewModel;
        private Guid _viewModelId;
        private bool isFromSettings;
        private string header;
        private bool isAnyErrorAvailable;
        /// <summary>
        /// Starts true so NavigateToNextScreen works before any checkbox or permission check has
        /// updated it.
        /// </summary>
        private bool isAnyTeamMigrating = true;
        private BindableCollection<TeamResourceViewModel> notAccessibleTeams;
        private Visibility permissionsDialogVisibility = Visibility.Collapsed;
        private bool migrateAllChecked;
        /// <summary>
        /// Re-entrancy guard shared by SetMigrateAllChecked, MigrateAllFilter and MigrateChecked,
        /// so that a change made by one does not set off the others.
        /// </summary>
        private bool _isInProcess;
        /// <summary>
        /// Local parts of the destination groups' mail addresses, filled by
        /// FetchDestinationTeamsAsync; empty until then.
        /// </summary>
        private List<string> _destGoupAliases = new List<string>();
        private Object selectedPrivacyLvl = null;

        public BindableCollection<TeamResourceViewModel> Teams
        {
            get
            {
                return teams;
            }
            set
            {
                teams = value;
                NotifyOfPropertyChange(() => Teams);
            }
        }
        public Visibility ChannelConfigurationVisibilty
        {
            get
            {
                return channelConfigurationVisibilty;
            }
            set
            {
                channelConfigurationVisibilty = value;
                NotifyOfPropertyChange(() => ChannelConfigurationVisibilty);
            }
        }
        public ChannelConfigurationViewModel ChannelConfigurationViewModel
        {
            get
            {
                return channelConfigurationViewModel;
            }
            set
            {
                channelConfigurationViewModel = value;
                NotifyOfPropertyChange(() => ChannelConfigurationViewModel);
            }
        }
        public TeamResourceViewModel CurrentResource { get; set; }

        public bool IsFromSettings
        {
            get
            {
                return isFromSettings;
            }
            set
            {
                isFromSettings = value;
                NotifyOfPropertyChange(() => IsFromSettings);
            }
        }

        public string Header
        {
            get
            {
                return header;
            }
            set
            {
                header = value;
                NotifyOfPropertyChange(() => Header);
            }
        }

        public bool IsAnyTeamMigrating
        {
            get
            {
                return isAnyTeamMigrating;
            }
            set
            {
                isAnyTeamMigrating = value;
                NotifyOfPropertyChange(() => IsAnyTeamMigrating);
            }
        }

        public bool IsAnyErrorAvailable
        {
            get
            {
                return isAnyErrorAvailable;
            }
            set
            {
                isAnyErrorAvailable = value;
                NotifyOfPropertyChange(() => IsAnyErrorAvailable);
            }
        }

        public BindableCollection<TeamResourceViewModel> NotAccessibleTeams
        {
            get
            {
                return notAccessibleTeams;
            }

            set
            {
                notAccessibleTeams = value;
                NotifyOfPropertyChange(() => NotAccessibleTeams);
            }
        }

        public Visibility PermissionsDialogVisibility
        {
            get
            {
                return permissionsDialogVisibility;
            }
            set
            {
                permissionsDialogVisibility = value;
                NotifyOfPropertyChange(() => PermissionsDialogVisibility);
            }
        }

        /// <summary>
        /// Setting a non-null value casts it to KindOfChannel, so anything other than that enum
        /// throws InvalidCastException, and copies it to every team in the current, possibly
        /// filtered, Teams view.
        /// </summary>
        public object SelectedPrivacyLvl
        {
            get
            {
                return selectedPrivacyLvl;
            }
            set
            {
                selectedPrivacyLvl = value;
                if (value != null)
                    PrivacyLevelFilterSelectionChanged((KindOfChannel)value);
                NotifyOfPropertyChange(() => SelectedPrivacyLvl);
            }
        }

        public bool MigrateAllChecked
        {
            get
            {
                return migrateAllChecked;
            }
            set
            {
                migrateAllChecked = value;
                NotifyOfPropertyChange(() => MigrateAllChecked);
            }
        }

        /// <summary>
        /// _viewModelId is generated here and passed to the channel dialog, so Handle can tell that
        /// dialog's close messages from those of other screens.
        /// </summary>
        public TeamsConfigurationViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory,
             Guid parentId, MicrosoftConnection microsoftUser,
             MicrosoftConnection targetConnection, int nextScreenNumber, bool isContentMigration = false)
             : base(eventAggregator, migrationBaseFactory, parentId)
        {
            this.NextScreenNumber = nextScreenNumber;
            this.delayTimer = new System.Timers.Timer(600);
            this._isContentMigration = isContentMigration;
            this._sourceConnection = microsoftUser;
            this._viewModelId = Guid.NewGuid();
            this._targetConnection = targetConnection;
            PrepareHeader();
        }

        /// <summary>
        /// Sets Header only when the first Microsoft connection of the source and of the
        /// destination have the same DisplayableId; the validation methods treat a non-empty Header
        /// as same-tenant mode.
        /// </summary>
        private void PrepareHeader()
        {
            if (MigrationConfig.SourceConnection.MicrosoftConnections.FirstOrDefault().DisplayableId
                .EqualInvariant(MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault().DisplayableId))
            {
                Header = "Both Source and destination tenants are same. copying will duplicate the Team(s)";
            }
        }

        private void PrivacyLevelFilterSelectionChanged(KindOfChannel kindOfChannel)
        {
            foreach (var item in Teams)
            {
                item.KindOfChannel = kindOfChannel;
            }
        }

        /// <summary>
        /// All returns true on an empty sequence, so with no teams in view the select-all box is
        /// shown checked.
        /// </summary>
        private void SetMigrateAllChecked()
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                MigrateAllChecked = Teams.All(s => s.CanMigrate);
                _isInProcess = false;
            }
        }

        /// <summary>
        /// Applies the select-all box to the teams currently in view; the guard stops per-team
        /// change handlers from recomputing MigrateAllChecked halfway through the loop.
        /// </summary>
        public void MigrateAllFilter(bool canMigrate)
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                foreach (var item in Teams)
                {
                    item.CanMigrate = canMigrate;
                }
                _isInProcess = false;
            }
        }

        /// <summary>
        /// ValidateGroups runs on a thread-pool thread, so the team properties it sets change off
        /// the UI thread; the select-all state is computed after it finishes.
        /// </summary>
        public async Task Initailize(List<SKTenantGroup> resourceNodes)
        {
            Teams = new BindableCollection<TeamResourceViewModel>(resourceNodes.Select(s => CreateTeamViewModel(s)));
            _rawTeams = Teams.ToList();
            HasItems = teams.Count > 0;
            await Task.Run(() => ValidateGroups());
            SetMigrateAllChecked();
        }

        public async Task FetchDestinationTeamsAsync()
        {
            try
            {
                using (ITeamsDataProvider teamsDataProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    var destTeams = await teamsDataProvider.GetGroups(MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault(), false);
                    _destGoupAliases = destTeams.Select(team => team.Mail.Split('@')[0]).ToList();
                }
            }
            catch (Exception ex)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex, "");
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage()
                {
                    ViewModelId = MigrationConfig.Id,
                    Exception = ex,
                    ExceptionMsg = ex.GetExceptionMessage()
                });
            }
        }

        /// <summary>
        /// Asks the provider to add the current user to every team in the current view and returns
        /// per-team ownership info keyed by team id. Teams where the user is neither owner nor
        /// temporary owner move to NotAccessibleTeams and leave both lists. UserInfo is stored
        /// either way, and the permissions dialog opens when at least one team was removed.
        /// Failures are only logged.
        /// </summary>
        public async Task CheckUserPermissionsOnTeams()
        {
            try
            {
                using (ITeamsDataProvider teamsDataProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    var userPermissionsInfo = await teamsDataProvider.AddCurrentUserToSelectedTeams(
                        MigrationConfig.SourceConnection.MicrosoftConnections[0],
                        teams.Select(team => team.Team.Id).ToList()
                    );
                    NotAccessibleTeams = new BindableCollection<TeamResourceViewModel>();
                    foreach (var item in userPermissionsInfo)
                    {
                        var teamResource = teams.FirstOrDefault(team => team.Team.Id.EqualInvariant(item.Key));
                        if (teamResource != null)
                        {
                            if (!item.Value.IsTeamOwner && !item.Value.IsTemporaryOwner)
                            {
                                NotAccessibleTeams.Add(teamResource);
                                teams.Remove(teamResource);
                                _rawTeams.Remove(teamResource);
                            }
                            // Runs for accessible and removed teams alike, so the dialog entries
                            // carry their permission info too.
                            teamResource.UserInfo = item.Value;
                        }
                    }

                    PermissionsDialogVisibility = NotAccessibleTeams.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    IsAnyTeamMigrating = teams.Count > 0;
                }
            }
            catch (Exception ex)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Restores the screen from a saved configuration; unlike the other overload it does not
        /// recompute the select-all state.
        /// </summary>
        public async Task Initailize(List<TeamConfiguredResource> teamConfiguredResources)
        {
            Teams = new BindableCollection<TeamResourceViewModel>(teamConfiguredResources.Select(s => CreateTeamViewModel(s)));
            _rawTeams = Teams.ToList();
            HasItems = teams.Count > 0;
            await Task.Run(() => ValidateGroups());
        }

        /// <summary>
        /// Rebuilds only the name, id and template of the source group, so Team.MailNickName is
        /// left unset for teams loaded this way.
        /// </summary>
        private TeamResourceViewModel CreateTeamViewModel(TeamConfiguredResource team)
        {
            var teamsResource = new TeamResourceViewModel()
            {
                Team = new SKTenantGroup() { DisplayName = team.TeamName, Id = team.Id, TeamTemplate = team.TeamTemplate },
                DestName = team.DestinationName,
                Description = team.Description,
                KindOfTeam = team.KindOfTeam,
                GroupAlias = team.TeamGroupAliasName,
                UserInfo = team.UserInfo,
                Channels = team.Channels.Select(s => CreateChnnel(s)).ToList()
            };
            UpdateActionDescription(teamsResource);
            return teamsResource;
        }

        /// <summary>
        /// Copies every channel option from the saved configuration so the channel dialog opens
        /// with the earlier choices.
        /// </summary>
        private ChannelResource CreateChnnel(ChannelConfiguredResource s)
        {
            return new ChannelResource()
            {
                Resource = new SKChannel { Id = s.id, DisplayName = s.ChannelName },
                DestName = s.DestinationName,
                KindOfChannel = s.KindOfChannel,
                CanMergeNestedFolder = s.CanMergeNestedFolder,
                CanMigrateFiles = s.CanMigrateFiles,
                CanMigrate = s.CanMigrate,
                CanMigrateConversations = s.CanMigrateConversations,
                ConversationsMigrateAs = s.ConversationsMigrateAs
            };
        }

        /// <summary>
        /// In same-tenant mode, a team whose alias equals its source MailNickName, ignoring case,
        /// is marked invalid because it would merge into itself. Otherwise the alias is checked
        /// against the destination aliases and against the naming rules.
        /// </summary>
        private void ValidateGroups()
        {
            foreach (var team in Teams)
            {
                if (!string.IsNullOrEmpty(Header) && team.GroupAlias.EqualInvariant(team.Team.MailNickName, StringComparison.InvariantCultureIgnoreCase))
                {
                    team.IsValidName = false;
                    team.ErrorMessage = "A Team can't be merged with itself. Rename the team and try again.";
                }
                else
                {
                    // Plain string.Equals, so this match is case-sensitive and ordinal.
                    team.IsGroupExist = _destGoupAliases.Any(s => s.Equals(team.GroupAlias));
                    if (team.IsGroupExist)
                    {
                        team.GroupAliasesMsg = "Team with same name already exists at destination. Proceeding further will merge the team with the existing team";
                    }
                    team.IsValidName = IsValidName(team);
                    // The character-rule message is assigned even when the name is valid;
                    // IsValidName decides whether it applies.
                    team.ErrorMessage = "You can only add letters, numbers, and the following special characters: underscore, dash, single quotes and period (_, -, ', .).";
                }
            }
        }

        /// <summary>
        /// Runs after an alias edit. In same-tenant mode it first rechecks every team in view for
        /// self-merge. Then, unless the edited team merges with itself, it recomputes whether that
        /// alias exists at the destination and scans the other teams in view for the same alias.
        /// For example, two teams both aliased "sales" set IsGroupExist and the duplicate-name
        /// message on the edited one.
        /// </summary>
        public void OnGroupAliasTextChanged(TeamResourceViewModel vm)
        {
            foreach (var team in Teams)
            {
                if (!string.IsNullOrEmpty(Header))
                {
                    if (team.GroupAlias.EqualInvariant(team.Team.MailNickName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        team.IsValidName = false;
                        team.ErrorMessage = "A Team can't be merged with itself. Rename the team and try again.";
                    }
                    else
                    {
                        team.ErrorMessage = team.ErrorMessage = "You can only add letters, numbers, and the following special characters: underscore, dash, single quotes and period (_, -, ', .).";
                    }
                }
            }
            if (!vm.ErrorMessage.Equals("A Team can't be merged with itself. Rename the team and try again."))
            {
                vm.IsGroupExist = _destGoupAliases.Any(s => s.EqualInvariant(vm.GroupAlias));
                // Set whether or not a match was found; IsGroupExist decides whether it counts.
                vm.GroupAliasesMsg = "Team with same name already exists at destination. Proceeding further will merge the team with the existing team";
                foreach (var destTeam in Teams.Where(t => !t.ErrorMessage.Equals("A Team can't be merged with itself. Rename the team and try again.")))
                {
                    if (destTeam.Team != null & destTeam.Team.Id != vm.Team.Id && destTeam.GroupAlias.EqualInvariant(vm.GroupAlias))
                    {
                        vm.IsGroupExist = true;
                        vm.GroupAliasesMsg = "Duplicate Name. Proceeding further will merge both the teams into one";
                    }
                    // Runs once per team in the loop, so the edited team's validity and
                    // description are refreshed whenever at least one team in view passes the
                    // self-merge check.
                    vm.IsValidName = IsValidName(vm);
                    UpdateActionDescription(vm);
                }
            }
        }

        /// <summary>
        /// Any Visibility other than "public" maps to Private. The alias starts as the source
        /// MailNickName, so in same-tenant mode every freshly loaded team is flagged as
        /// self-merging until it is renamed.
        /// </summary>
        private TeamResourceViewModel CreateTeamViewModel(SKTenantGroup tenantGroup)
        {
            var teamsResource = new TeamResourceViewModel()
            {
                Team = tenantGroup,
                DestName = tenantGroup.DisplayName,
                Description = tenantGroup.Description,
                KindOfTeam = tenantGroup.Visibility.EqualInvariant("public") ? KindOfTeam.Public : KindOfTeam.Private,
                GroupAlias = tenantGroup.MailNickName
            };
            UpdateActionDescription(teamsResource);
            return teamsResource;
        }

        /// <summary>
        /// Shows the busy indicator while channels load, and passes the team's current channel
        /// settings so earlier edits reappear. The dialog carries _viewModelId, and Handle copies
        /// its channels back into CurrentResource when it closes.
        /// </summary>
        public async void OpenChannelsConfigurations(TeamResourceViewModel teamResourceViewModel)
        {
            SetBusy(true);
            CurrentResource = teamResourceViewModel;
            ChannelConfigurationViewModel = new ChannelConfigurationViewModel(EventAggregator, MigrationBaseFactory, _viewModelId, _sourceConnection, false)
            {
                TeamName = teamResourceViewModel.Team.DisplayName
            };
            await ChannelConfigurationViewModel.FetchChannelsAsync(teamResourceViewModel.Team.Id, CurrentResource.Channels, teamResourceViewModel.Team.Id);
            ChannelConfigurationVisibilty = Visibility.Visible;
            SetBusy(false);
        }

        /// <summary>
        /// Busy messages are addressed to the parent screen, not to this widget's own id.
        /// </summary>
        protected void SetBusy(bool isBusy)
        {
            EventAggregator.PublishOnUIThread(new BusyMessage()
            {
                ViewModelId = ParentViewModelId,
                IsBusy = isBusy
            });
        }

        /// <summary>
        /// Debounces typing: the first keystroke starts the timer and later ones stop and restart
        /// it, so typing "abc" quickly runs one search about 600 ms after the "c".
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
                delayTimer.AutoReset = false;
                delayTimer.Enabled = false;
                delayTimer.Enabled = true;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the search runs off the
        /// UI thread.
        /// </summary>
        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            delayTimer.Enabled = false;
            SearchResources();
        }

        /// <summary>
        /// Does nothing when no team is selected. Otherwise it clears the search text and validates
        /// the aliases of every selected team, and it publishes navigation only when none is
        /// invalid. The busy indicator is cleared in finally, even when validation throws.
        /// </summary>
        public void NavigateToNextScreen()
        {
            if (IsAnyTeamMigrating)
            {
                try
                {
                    ClearSearchText();
                    SetBusy(true);
                    IsAnyErrorAvailable = !IsCustomNamesValid();
                    if (!IsAnyErrorAvailable)
                        EventAggregator.PublishOnCurrentThread(new NavigationMessage
                        {
                            ScreenNumber = NextScreenNumber,
                            ViewModelId = ParentViewModelId
                        });
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    SetBusy(false);
                }
            }
        }

        /// <summary>
        /// Checks only teams marked for migration. In same-tenant mode the first self-merging alias
        /// returns false at once; otherwise every selected team's IsValidName is recomputed before
        /// the final check.
        /// </summary>
        private bool IsCustomNamesValid()
        {
            foreach (var item in Teams.Where(s => s.CanMigrate))
            {
                if (!string.IsNullOrEmpty(Header) && item.GroupAlias.EqualInvariant(item.Team.MailNickName, StringComparison.InvariantCultureIgnoreCase))
                {
                    item.IsValidName = false;
                    return false;
                }
                else
                {
                    item.IsValidName = IsValidName(item);
                }
            }
            return !Teams.Where(s => s.CanMigrate).Any(s => !s.IsValidName);
        }

        /// <summary>
        /// Rejects empty aliases, spaces, any character outside letters, digits, underscore,
        /// apostrophe, period and dash, and lengths over 64. " sales" gets past the Trim check but
        /// fails the pattern on its leading space, "sales.eu-2" passes, and "my team" fails.
        /// </summary>
        public bool IsValidName(TeamResourceViewModel team)
        {
            string input = team.GroupAlias;
            if (string.IsNullOrEmpty(input))
                return false;

            if (input.Trim().Contains(" "))
            {
                return false;
            }
            return Regex.IsMatch(input, "^[a-zA-Z0-9_'.-]*$") && input.Length <= 64;
        }

        /// <summary>
        /// Also refreshes the select-all box against the teams left in view.
        /// </summary>
        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
                SearchText = string.Empty;
            SetMigrateAllChecked();
        }

        /// <summary>
        /// The flag is not read; the target is two screens before NextScreenNumber, so 6 navigates
        /// to 4.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious)
        {
            EventAggregator.PublishOnCurrentThread(new NavigationMessage
            {
                ScreenNumber = NextScreenNumber - 2,
                ViewModelId = ParentViewModelId
            });
        }

        /// <summary>
        /// Select-all becomes checked only when this box was checked and every team in view is
        /// selected. When no team remains selected, it asks the parent to reset team values for
        /// screen 4.
        /// </summary>
        public void MigrateChecked(TeamResourceViewModel teamResourceViewModel, bool isChecked)
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                MigrateAllChecked = isChecked && Teams.All(s => s.CanMigrate);
                UpdateActionDescription(teamResourceViewModel);
                IsAnyTeamMigrating = Teams.Any(s => s.CanMigrate);
                if (!IsAnyTeamMigrating)
                {
                    EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage
                    {
                        CurrentScreenNumber = 4,
                        ViewModelId = ParentViewModelId
                    });
                }
                _isInProcess = false;
            }
        }

        /// <summary>
        /// Example: a selected team "Sales" renamed "Sales EU", public, alias "sales-eu" reads as
        /// migrating "Sales" as "Sales EU" with "Public" privacy and alias "sales-eu"; an
        /// unselected team only gets the skip text.
        /// </summary>
        public void UpdateActionDescription(TeamResourceViewModel teamResourceViewModel)
        {
            if (teamResourceViewModel.CanMigrate)
            {
                teamResourceViewModel.ActionDescription = $"Migrate “{teamResourceViewModel.Team.DisplayName}” Team as “{teamResourceViewModel.DestName}” in destination tenant" +
                    $" with “{teamResourceViewModel.KindOfTeam.ToString()}” privacy level and Group alias as “{teamResourceViewModel.GroupAlias}”";
            }
            else
            {
                teamResourceViewModel.ActionDescription = $"Skip the Team “{teamResourceViewModel.Team.DisplayName}” from the migration";
            }
        }

        /// <summary>
        /// Matches the search text, ignoring case, as a substring of the display name, description,
        /// alias or destination name. Each search replaces Teams with a new collection built from
        /// _rawTeams, and an empty search restores all of them.
        /// </summary>
        public void SearchResources()
        {
            try
            {
                delayTimer.Enabled = false;
                if (!string.IsNullOrEmpty(SearchText))
                {
                    Teams = new BindableCollection<TeamResourceViewModel>(_rawTeams.Where(c =>
                    (c.Team != null && !string.IsNullOrEmpty(c.Team.DisplayName) && c.Team.DisplayName.Contains(this.SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                    (!string.IsNullOrEmpty(c.Description) && c.Description.Contains(this.SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                    (!string.IsNullOrEmpty(c.GroupAlias) && c.GroupAlias.Contains(this.SearchText, StringComparison.InvariantCultureIgnoreCase)) ||
                    (!string.IsNullOrEmpty(c.DestName) && c.DestName.Contains(this.SearchText, StringComparison.InvariantCultureIgnoreCase))
                    ));
                }
                else
                {
                    Teams = new BindableCollection<TeamResourceViewModel>(_rawTeams);
                }
                HasItems = Teams.Count > 0;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Reacts only to its own channel dialog. It copies the dialog's channels back to the team
        /// being edited, which is null when the dialog has none, then hides the panel.
        /// </summary>
        public void Handle(CloseAddDialogMessage message)
        {
            if (message != null && message.ViewModelId == _viewModelId)
            {
                if (message.DialogType == typeof(ChannelConfigurationViewModel))
                {
                    CurrentResource.Channels = this.ChannelConfigurationViewModel.Channels?.ToList();
                    ChannelConfigurationVisibilty = Visibility.Collapsed;
                }
            }
        }
    }
}
