/*
 * Loads the tenant's teams from the Teams data provider, filters them by the search text and lets
 * the user either create a new team for the source site or pick an existing one. _allTeams holds
 * the full name-sorted list from the last fetch, and SearchResources rebuilds the bound Teams
 * collection from it. Changing TeamName, MigrateAsNewTeam or the picked team publishes
 * ResetTeamValuesMessage, which discards the wizard's later steps. In existing-team mode, a picked
 * team gets a MigrateToExistingTeamsViewModel that loads its channels. NavigateToNextScreen
 * creates the new team at most once per name, or checks the channel choice, before publishing
 * NavigationMessage.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamExplorer
{
    /// <summary>
    /// The "Migrate as Teams" step of the SharePoint to Teams wizard: the source site (sourceResource)
    /// becomes a new team named TeamName, or goes into an existing team of the tenant (SelectedTeam),
    /// as a new channel or into one of its channels (MigrateToExistingTeamsViewModel). Next makes the
    /// new team (IsNewTeamCreated, SelectedTeam is then the team made) and moves the wizard
    /// (ParentViewModelId) to the step numbered NextScreenNumber.
    /// </summary>
    public class TeamExplorerViewModel : BaseWidgetScreen
    {
        /// <summary>
        /// The account used for every provider call here, both for listing groups and for creating
        /// the team.
        /// </summary>
        private readonly MicrosoftConnection _connection;
        /// <summary>
        /// The site being migrated; only its Description is passed on to the new team, and it may
        /// be null.
        /// </summary>
        private readonly Resource _sourceResource;
        /// <summary>
        /// Empty until FetchTeamsAsync succeeds, so until then the duplicate-name warning in
        /// TeamName never appears.
        /// </summary>
        private List<ResourceNode> _allTeams = new List<ResourceNode>();
        /// <summary>
        /// Bound to the view and replaced as a whole by SearchResources rather than edited in
        /// place.
        /// </summary>
        private BindableCollection<ResourceNode> teams = new BindableCollection<ResourceNode>();
        private ResourceNode selectedTeam;
        /// <summary>
        /// Starts true, so no existing-team step is built until the user switches modes.
        /// </summary>
        private bool migrateAsNewTeam = true;
        private bool isNewTeamCreated;
        private string teamName;
        private string warningMessageTxt;
        private MigrateToExistingTeamsViewModel migrateToExistingTeamsViewModel;

        public TeamExplorerViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, Guid parentId,
            MicrosoftConnection connection, int screenPosition, Resource sourceResource)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            _connection = connection;
            _sourceResource = sourceResource;
            // screenPosition is the wizard step that Next navigates to.
            NextScreenNumber = screenPosition;
            // Writes the field directly, so construction neither publishes a reset nor computes
            // the warning; FetchTeamsAsync later reassigns TeamName to do both.
            teamName = sourceResource?.Name;
        }

        /// <summary>The tenant's teams (filtered by SearchText).</summary>
        public BindableCollection<ResourceNode> Teams
        {
            get { return teams; }
            set { teams = value; NotifyOfPropertyChange(() => Teams); }
        }

        /// <summary>The existing team picked, or the team made for the site once Next made it.</summary>
        public ResourceNode SelectedTeam
        {
            get { return selectedTeam; }
            set
            {
                // The same team set again returns here, so the existing-team step is not rebuilt
                // and no reset is sent.
                if (selectedTeam == value)
                    return;
                selectedTeam = value;
                NotifyOfPropertyChange(() => SelectedTeam);
                // In new-team mode a pick only stores the team; NavigateToNextScreen sets the made
                // team through the field instead.
                if (!MigrateAsNewTeam)
                    PrepareExistingTeam();
            }
        }

        /// <summary>The site becomes a new team (true) or goes into the existing SelectedTeam (false).</summary>
        public bool MigrateAsNewTeam
        {
            get { return migrateAsNewTeam; }
            set
            {
                migrateAsNewTeam = value;
                NotifyOfPropertyChange(() => MigrateAsNewTeam);
                // The reset is sent on every assignment, even when the value does not change.
                ResetLaterSteps();
                // Switching to a new team drops the existing-team step; switching back builds it
                // for the current SelectedTeam, or clears it if none is picked.
                if (value)
                    MigrateToExistingTeamsViewModel = null;
                else
                    PrepareExistingTeam();
            }
        }

        /// <summary>True once Next made the new team (or found the tenant's team of that name).</summary>
        public bool IsNewTeamCreated
        {
            get { return isNewTeamCreated; }
            set { isNewTeamCreated = value; NotifyOfPropertyChange(() => IsNewTeamCreated); }
        }

        /// <summary>The new team's name; the source site's name to start with.</summary>
        public string TeamName
        {
            get { return teamName; }
            set
            {
                teamName = value;
                NotifyOfPropertyChange(() => TeamName);
                // A team made under the old name no longer counts, so the next Next creates a team
                // with the new name.
                IsNewTeamCreated = false;
                ResetLaterSteps();
                // The name is checked against every fetched team, not just the filtered ones; for
                // example, with a tenant team "Sales", typing "Sales" shows the warning and any
                // other name clears it.
                WarningMessageTxt = _allTeams.Any(t => t.Resource.Name.EqualInvariant(value))
                    ? "A team with the same name already exists at destination. Proceeding further will migrate into that team."
                    : string.Empty;
            }
        }

        public string WarningMessageTxt
        {
            get { return warningMessageTxt; }
            set { warningMessageTxt = value; NotifyOfPropertyChange(() => WarningMessageTxt); }
        }

        public MigrateToExistingTeamsViewModel MigrateToExistingTeamsViewModel
        {
            get { return migrateToExistingTeamsViewModel; }
            set { migrateToExistingTeamsViewModel = value; NotifyOfPropertyChange(() => MigrateToExistingTeamsViewModel); }
        }

        /// <summary>Reads the tenant's teams through the Teams data provider.</summary>
        public async Task FetchTeamsAsync()
        {
            try
            {
                SetBusy(true);
                // The using block disposes the provider once the groups are read.
                using (var provider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    var groups = await provider.GetGroups(_connection);
                    // Each group becomes a Team node whose MailNickName is kept as InternalName;
                    // the list is sorted by name for display.
                    _allTeams = groups.Select(g => new ResourceNode(new Resource
                    {
                        ID = g.Id,
                        Name = g.DisplayName,
                        Description = g.Description,
                        InternalName = g.MailNickName,
                        NodeType = SharePointSiteObject.Team
                    })).OrderBy(t => t.Resource.Name).ToList();
                }
                // Applies the current search text to the fresh list.
                SearchResources();
                // Running the setter on the same value recomputes the duplicate warning against
                // the loaded teams, but it also clears IsNewTeamCreated and publishes the reset.
                TeamName = TeamName;
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
                // The failure is passed to the wizard, with readable text from SKHelper, so the
                // user sees it.
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
            }
            finally
            {
                SetBusy(false);
            }
        }

        public Task RefreshCollectionAsync()
        {
            return FetchTeamsAsync();
        }

        public void SearchTextChanged(string text)
        {
            // SearchText is stored before filtering, so a later refresh keeps the filter.
            SearchText = text;
            SearchResources();
        }

        public void SearchResources()
        {
            // This is a case-insensitive substring match, so "eng" keeps "Engineering". Teams with
            // a null name drop out only while a filter is set.
            Teams = new BindableCollection<ResourceNode>(string.IsNullOrEmpty(SearchText) ? _allTeams
                : _allTeams.Where(t => t.Resource.Name != null && t.Resource.Name.IndexOf(SearchText, StringComparison.InvariantCultureIgnoreCase) >= 0));
            // HasItems lets the view show its empty state when nothing matches.
            HasItems = Teams.Count > 0;
        }

        public void ClearSearchText()
        {
            // With no text to clear, the list is left alone.
            if (!string.IsNullOrEmpty(SearchText))
            {
                SearchText = string.Empty;
                SearchResources();
            }
        }

        /// <summary>
        /// A new team is made (unless made already) and becomes SelectedTeam; an existing team needs a
        /// valid new channel name or a channel picked. Then the wizard moves on.
        /// </summary>
        public async Task NavigateToNextScreen()
        {
            try
            {
                if (MigrateAsNewTeam)
                {
                    if (string.IsNullOrWhiteSpace(TeamName))
                    {
                        // This message replaces any duplicate-name warning that was showing.
                        WarningMessageTxt = "Team name is required";
                        return;
                    }
                    // Prevents a second team when the user comes back and presses Next again with
                    // the same name.
                    if (!IsNewTeamCreated)
                    {
                        SetBusy(true, "Creating team...");
                        using (var provider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                        {
                            // Uses the trimmed name and the site's description, and always creates
                            // a public team.
                            var team = await provider.CreateTeam(_connection, TeamName.Trim(), _sourceResource?.Description, KindOfTeam.Public);
                            // Sets the field rather than the property, skipping the equality check
                            // and the existing-team preparation; the node carries only the ID, the
                            // name and the type.
                            selectedTeam = new ResourceNode(new Resource { ID = team.Id, Name = TeamName.Trim(), NodeType = SharePointSiteObject.Team });
                        }
                        // Needed because the field was set directly.
                        NotifyOfPropertyChange(() => SelectedTeam);
                        IsNewTeamCreated = true;
                    }
                }
                else
                {
                    var existing = MigrateToExistingTeamsViewModel;
                    // With no team picked, or before its step is built, Next does nothing and
                    // shows no message.
                    if (SelectedTeam == null || existing == null)
                        return;
                    if (existing.MigrateAsNewChannel)
                    {
                        // ValidateChannelName fills ChannelErrorMessage; a null name is checked as
                        // an empty one.
                        existing.ValidateChannelName(existing.NewChannelName ?? string.Empty);
                        if (!string.IsNullOrEmpty(existing.ChannelErrorMessage))
                            return;
                    }
                    else if (existing.TeamsResourceExplorer?.SelectedResource == null)
                        return;
                }
                // Reached only when every check above passes; the handlers run on the calling
                // thread.
                EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex);
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = MigrationConfig.Id, Exception = ex, ExceptionMsg = SKHelper.GetExceptionMessage(ex) });
            }
            finally
            {
                // Also runs after the early returns above, because they sit inside the try.
                SetBusy(false);
            }
        }

        /// <summary>The existing team's step: its channels, or a new channel named after the site.</summary>
        private async void PrepareExistingTeam()
        {
            // Clears the later steps before the new team's step replaces the old one.
            ResetLaterSteps();
            if (SelectedTeam == null)
            {
                MigrateToExistingTeamsViewModel = null;
                return;
            }
            try
            {
                SetBusy(true);
                var existing = new MigrateToExistingTeamsViewModel(EventAggregator, MigrationBaseFactory, SelectedTeam.Resource, ParentViewModelId);
                // Assigned before loading, so the view shows the new step while its channels load.
                MigrateToExistingTeamsViewModel = existing;
                // Because the method is async void, the setters that call it cannot await it; a
                // failure here is only logged and not shown to the user.
                await existing.PrepareTeamResourceExplorer();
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

        private void ResetLaterSteps()
        {
            // Always resets from step 4 of the parent wizard, whatever this screen's own position
            // is.
            EventAggregator?.PublishOnUIThread(new ResetTeamValuesMessage { CurrentScreenNumber = 4, ViewModelId = ParentViewModelId });
        }
    }
}
