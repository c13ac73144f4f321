/*
 * Backs a dialog where the user reviews Slack channels before they move into a Teams team,
 * choosing per channel whether to migrate it, its files and its conversations, its privacy level
 * and its destination name. The full row list, sorted by display name, is kept in
 * RawSlackChannelResources, while ChannelResources holds the subset on screen, rebuilt by the view
 * selector and narrowed by a debounced search. Bulk select-all handlers act on the shown rows, and
 * the _isInProcess flag keeps them idle while the select-all flags are recomputed from row state.
 * Destination names are checked against each other, against the team's existing channels loaded by
 * FetchTeamsChannels, and against Teams naming rules. Save and NavigateToNextScreen proceed only
 * when no row marked to migrate carries an error message, and busy, close and navigation notices
 * go out through the event aggregator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Services.Factory;
using System.ComponentModel;
using System.Timers;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.Teams;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackConfigExplorer
{
    public class SlackChannelConfigurationViewModel : BaseWidgetScreen
    {
        /// <summary>
        /// Every row passed to the constructor, sorted by display name; selected counts,
        /// validation, Save and navigation read this list, so rows hidden by a view or search still
        /// count.
        /// </summary>
        public List<ChannelResource> RawSlackChannelResources { get; set; }
        private BindableCollection<ChannelResource> channelResources;

        /// <summary>
        /// Rows currently displayed. Each view change or search replaces the collection instance
        /// rather than editing it, and it holds the same row objects as RawSlackChannelResources,
        /// so edits made through it show in the full list.
        /// </summary>
        public BindableCollection<ChannelResource> ChannelResources
        {
            get { return channelResources; }
            set
            {
                channelResources = value;
                NotifyOfPropertyChange(() => ChannelResources);
            }
        }
        private bool isFromWorkSpace;

        public bool IsFromWorkSpace
        {
            get { return isFromWorkSpace; }
            set
            {
                isFromWorkSpace = value;
                NotifyOfPropertyChange(() => IsFromWorkSpace);
            }
        }
        /// <summary>
        /// Debounce timer for search: 600 ms after the last keystroke it raises Elapsed, which runs
        /// SearchResources.
        /// </summary>
        System.Timers.Timer _delayTimer;
        /// <summary>
        /// Set once the Elapsed handler is attached, so repeated typing does not subscribe it
        /// again.
        /// </summary>
        private bool _isFirstTimeSearched;
        /// <summary>
        /// Re-entrancy guard: true while rows or select-all flags are updated in bulk; the bulk and
        /// per-row handlers do nothing while it is set.
        /// </summary>
        private bool _isInProcess;
        private bool canShowNextButton;

        public bool CanShowNextButton
        {
            get { return canShowNextButton; }
            set { canShowNextButton = value; NotifyOfPropertyChange(() => CanShowNextButton); }
        }

        public string TeamName { get; set; }

        private BindableCollection<TeamResourceViewModel> teamResources;

        public BindableCollection<TeamResourceViewModel> TeamResources
        {
            get { return teamResources; }
            set { teamResources = value; NotifyOfPropertyChange(() => TeamResources); }
        }
        private bool canEditRows;

        public bool CanEditRows
        {
            get { return canEditRows; }
            set { canEditRows = value; NotifyOfPropertyChange(() => CanEditRows); }
        }

        private System.Windows.Visibility previousBtnVisibility = System.Windows.Visibility.Visible;

        public System.Windows.Visibility PreviousBtnVisibility
        {
            get { return previousBtnVisibility; }
            set
            {
                previousBtnVisibility = value;
                NotifyOfPropertyChange(() => PreviousBtnVisibility);
            }
        }

        private bool migrateAllChecked;
        public bool MigrateAllChecked
        {
            get { return migrateAllChecked; }
            set
            {
                migrateAllChecked = value;
                NotifyOfPropertyChange(() => MigrateAllChecked);
            }

        }

        private object selectedPrivacyLvl = null;

        public object SelectedPrivacyLvl
        {
            get { return selectedPrivacyLvl; }
            set
            {
                selectedPrivacyLvl = value;
                // A non-null choice is cast to KindOfChannel and applied to every shown row; null
                // is stored without touching any row.
                if (value != null)
                    PrivacyLevelFilterSelectionChanged((KindOfChannel)value);
                NotifyOfPropertyChange(() => SelectedPrivacyLvl);
            }
        }

        private bool selectAllMigrateConversations;
        public bool SelectAllMigrateConversations
        {
            get { return selectAllMigrateConversations; }
            set
            {
                selectAllMigrateConversations = value;
                NotifyOfPropertyChange(() => SelectAllMigrateConversations);
            }

        }

        private bool selectAllMigrateFiles;
        public bool SelectAllMigrateFiles
        {
            get { return selectAllMigrateFiles; }
            set
            {
                selectAllMigrateFiles = value;
                // Changing this flag refreshes SelectedItemsCount, which counts rows marked to
                // migrate in the full list.
                SetSelectedCount();
                NotifyOfPropertyChange(() => SelectAllMigrateFiles);
            }

        }

        private int totalItemsCount;

        public int TotalItemsCount
        {
            get { return totalItemsCount; }
            set { totalItemsCount = value; NotifyOfPropertyChange(() => TotalItemsCount); }
        }

        private int selectedItemsCount = 0;

        public int SelectedItemsCount
        {
            get { return selectedItemsCount; }
            set { selectedItemsCount = value; NotifyOfPropertyChange(() => SelectedItemsCount); }
        }



        private ViewItemType selectedViewItemType;
        /// <summary>
        /// Set while SelectedViewChanged clears SearchText, so SearchTextChanged ignores that
        /// change.
        /// </summary>
        private bool _isSearchDisabled = false;
        public ViewItemType SelectedViewItemType
        {
            get { return selectedViewItemType; }
            set
            {
                selectedViewItemType = value;
                NotifyOfPropertyChange(() => SelectedViewItemType);
            }
        }




        /// <summary>
        /// When canDisableColumns is true, CanEditRows is false, which also stops
        /// OnDestNameTextChanged from revalidating names.
        /// </summary>
        public SlackChannelConfigurationViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory,
            Guid parentId, IReadOnlyCollection<ChannelResource> channelResources, bool isFromWorkSpace = false,
            bool canShowNextButton = false, int nextScreenNumber = 0,
            bool canDisableColumns = false, string teamName = "")
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            this.CanEditRows = !canDisableColumns;
            // TeamName is assigned before PrepareItems because UpdateActionMessage writes it into
            // each row's description.
            TeamName = teamName;
            this.PrepareItems(channelResources);
            this.IsFromWorkSpace = isFromWorkSpace;
            this.CanShowNextButton = canShowNextButton;
            // The timer is created stopped; its Elapsed handler is attached on the first search
            // keystroke.
            this._delayTimer = new System.Timers.Timer(600);
            this.NextScreenNumber = nextScreenNumber;
        }
        /// <summary>
        /// Display names of channels already in the destination team, filled by FetchTeamsChannels;
        /// until then the list is empty, so duplicate checks compare rows only with each other and
        /// with "General".
        /// </summary>
        public List<string> _teamChannelNames = new List<string>();
        private void PrepareItems(IReadOnlyCollection<ChannelResource> channelResources)
        {
            // With null input both lists stay null and the counters keep their defaults.
            if (channelResources == null) return;

            this.RawSlackChannelResources = new List<ChannelResource>(channelResources?.OrderBy(s => s.Resource.DisplayName));
            // The shown collection starts as the whole list.
            this.ChannelResources = new BindableCollection<ChannelResource>(RawSlackChannelResources);
            foreach (ChannelResource channel in ChannelResources)
            {
                UpdateActionMessage(channel);
            }
            SetSelectAllChecked();
            // Both counters start at the row count, for example 12 rows give 12 and 12, replacing
            // the migrating-row count that SetSelectAllChecked just set.
            TotalItemsCount = SelectedItemsCount = this.ChannelResources.Count;
            HasItems = ChannelResources.Count > 0;
        }

        private void SetSelectAllChecked()
        {
            // Each select-all box is checked only when every shown row has that flag; with three
            // rows where one has CanMigrate false, MigrateAllChecked becomes false. The guard
            // keeps bulk handlers idle while these properties change.
            if (ChannelResources?.Count > 0)
            {
                _isInProcess = true;
                MigrateAllChecked = ChannelResources.All(s => s.CanMigrate == true);
                SelectAllMigrateFiles = ChannelResources.All(s => s.CanMigrateFiles == true);
                SelectAllMigrateConversations = ChannelResources.All(s => s.CanMigrateConversations == true);
                _isInProcess = false;
            }
            else
            {
                _isInProcess = true;
                // An empty view clears all three boxes.
                MigrateAllChecked = SelectAllMigrateFiles = SelectAllMigrateConversations = false;
                _isInProcess = false;

            }
            this.SetSelectedCount();
        }

        private void SetSelectedCount()
        {
            // Counts over the full list, not the view, so hidden rows marked to migrate still
            // count.
            if (RawSlackChannelResources != null)
                SelectedItemsCount = RawSlackChannelResources.Count(s => s.CanMigrate == true);
        }

        public void SearchTextChanged(string text)
        {
            if (!_isSearchDisabled)
            {
                if (!_isFirstTimeSearched)
                {
                    _delayTimer.Elapsed += DelayTimer_Elapsed;
                    _isFirstTimeSearched = true;
                }
                // The first keystroke starts the countdown; later ones restart it by toggling
                // Enabled, so keys at 0, 200 and 400 ms give one search near 1000 ms. AutoReset
                // false stops a restarted timer from repeating.
                if (!_delayTimer.Enabled)
                {
                    _delayTimer.Enabled = true;
                }
                else
                {
                    _delayTimer.AutoReset = false;
                    _delayTimer.Enabled = false;
                    _delayTimer.Enabled = true;
                }
            }
        }
        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer here makes one burst of typing give a single search.
            _delayTimer.Enabled = false;
            SearchResources();
        }
        public void SearchResources()
        {
            try
            {
                _delayTimer.Enabled = false;
                // Rebuilds the shown rows from the full list for the current view without clearing
                // SearchText, so the text filter below narrows that view rather than the previous
                // search result.
                this.SelectedViewChanged(true);
                if (!string.IsNullOrEmpty(SearchText))
                {
                    // Case-insensitive substring match on the display name; rows with an empty
                    // name never match, and empty search text leaves the whole view.
                    var filteredChannels = ChannelResources.Where(
                         c => !string.IsNullOrEmpty(c.Resource.DisplayName) && c.Resource.DisplayName.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))
                        .OrderBy(s => s.Resource.DisplayName);

                    ChannelResources = new BindableCollection<ChannelResource>(filteredChannels);

                }

                HasItems = ChannelResources.Count > 0;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Sets the files flag on each shown row only and rebuilds its description; rows hidden by
        /// a view or search keep their setting.
        /// </summary>
        public void MigrateAllFilesChecked(bool isMigrateAllFilesChecked)
        {
            try
            {
                if (!_isInProcess)
                {
                    _isInProcess = true;
                    foreach (ChannelResource channelResource in ChannelResources)
                    {
                        channelResource.CanMigrateFiles = isMigrateAllFilesChecked;
                        UpdateActionMessage(channelResource);
                    }
                    _isInProcess = false;
                }
            }
            catch (Exception ex)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                _isInProcess = false;
            }
        }
        /// <summary>
        /// Same pattern as MigrateAllFilesChecked, applied to the conversations flag.
        /// </summary>
        public void MigrateAllConversationsChecked(bool isChecked)
        {
            try
            {
                if (!_isInProcess)
                {
                    _isInProcess = true;
                    foreach (ChannelResource channelResource in ChannelResources)
                    {
                        channelResource.CanMigrateConversations = isChecked;
                        UpdateActionMessage(channelResource);
                    }
                    _isInProcess = false;
                }
            }
            catch (Exception ex)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                _isInProcess = false;
            }
        }
        /// <summary>
        /// Applies one privacy level to every shown row; descriptions are not rebuilt in this
        /// method.
        /// </summary>
        public void PrivacyLevelFilterSelectionChanged(KindOfChannel kindOfChannel)
        {
            try
            {
                if (!_isInProcess)
                {
                    _isInProcess = true;
                    foreach (ChannelResource channelResource in ChannelResources)
                    {
                        channelResource.KindOfChannel = kindOfChannel;
                    }
                    _isInProcess = false;
                }
            }
            catch (Exception ex)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                _isInProcess = false;
            }
        }

        /// <summary>
        /// Marks or unmarks every shown row for migration and rebuilds its description;
        /// SetSelectedCount then recounts over the full list, and it runs even when the guard
        /// skipped the loop.
        /// </summary>
        public void MigrateAllFilter(bool canMigrate)
        {
            try
            {

                if (!_isInProcess)
                {
                    _isInProcess = true;
                    foreach (ChannelResource channelResource in ChannelResources)
                    {
                        channelResource.CanMigrate = canMigrate;
                        UpdateActionMessage(channelResource);
                    }
                    _isInProcess = false;
                }
                SetSelectedCount();
            }
            catch (Exception ex)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                _isInProcess = false;
            }
        }
        public void MigrateFilesChecked(ChannelResource channelResource, bool isChecked)
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                // Unchecking a row clears the select-all box at once; checking sets it only if
                // every shown row now has files, reading the rows' current flags, this row's
                // included.
                SelectAllMigrateFiles = isChecked ? ChannelResources.All(s => s.CanMigrateFiles) : false;
                _isInProcess = false;
                UpdateActionMessage(channelResource);
            }
        }

        public void MigrateConversationsChecked(ChannelResource channelResource, bool isChecked)
        {
            if (!_isInProcess)
            {
                _isInProcess = true;
                // Same rule for conversations, written with && instead of the conditional.
                SelectAllMigrateConversations = isChecked && ChannelResources.All(s => s.CanMigrateConversations);
                _isInProcess = false;
                UpdateActionMessage(channelResource);
            }
        }

        public void UpdateActionMessage(ChannelResource channelResource)
        {
            if (channelResource != null && channelResource.CanMigrate)
            {
                string teamName = $"Migrate “" + channelResource.Resource.DisplayName + "” channel to the destination team ”" + TeamName + "” as “" + channelResource.DestName + "” channel with privacy level as “" + ((channelResource.KindOfChannel).ToString()).ToLower() + "”.";
                // When display and destination names match exactly, the text names the team and
                // lowercases the privacy level; otherwise it omits the team and keeps the level's
                // own casing. A row "dev" renamed "dev-team" gives "Migrate “dev” channel to the
                // destination team as “dev-team” channel with privacy level as …".
                teamName = channelResource.Resource.DisplayName == channelResource.DestName ? teamName : $"Migrate “" + channelResource.Resource.DisplayName + "” channel to the destination team as “" + channelResource.DestName + "” channel with privacy level as “" + (channelResource.KindOfChannel).ToString() + "”."; ;
                // The four checks cover each files/conversations combination once, so exactly one
                // suffix is appended.
                if (!channelResource.CanMigrateFiles && !channelResource.CanMigrateConversations)
                {
                    teamName += " Do not migrate its files and conversations";
                }
                if (channelResource.CanMigrateFiles && channelResource.CanMigrateConversations)
                {
                    teamName += " Migrate its files and conversations";
                }
                if (!channelResource.CanMigrateFiles && channelResource.CanMigrateConversations)
                {
                    teamName += " Migrate its conversations but do not migrate its files";
                }
                if (channelResource.CanMigrateFiles && !channelResource.CanMigrateConversations)
                {
                    teamName += " Migrate its files but do not migrate its conversations";
                }
                channelResource.ActionDescription = teamName;
            }
            else
            {
                // Rows not marked to migrate get a skip message; a missing display name becomes
                // empty text.
                channelResource.ActionDescription = $"Skip this Channel “" + (channelResource?.Resource?.DisplayName ?? string.Empty) + "” from the migration";
            }
        }

        public async Task FetchTeamsChannels(string teamId, MicrosoftConnection microsoftConnection)
        {
            try
            {
                SetBusy(true);

                using (ITeamsDataProvider teamDataProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    // GetChannels runs on a worker thread so the UI stays responsive; the provider
                    // is disposed once the names are copied.
                    List<SKChannel> teamChannels = await Task.Run(() => teamDataProvider.GetChannels(microsoftConnection, teamId));
                    // Only display names are kept; they feed the duplicate checks in
                    // ValidateChannels and OnDestNameTextChanged.
                    this._teamChannelNames = new List<string>(teamChannels.Select(s => s.DisplayName));
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the previous names stay in place.
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                // Busy is cleared on success and failure alike.
                SetBusy(false);
            }
        }

        private void SetBusy(bool isBusy, string msg = "")
        {
            // Busy state is reported under the parent view model's id.
            this.EventAggregator.PublishOnUIThread(new BusyMessage { ViewModelId = this.ParentViewModelId, IsBusy = isBusy, Message = msg });
        }

        /// <summary>
        /// To Validate if there are any same duplicate channels.
        /// </summary>
        public void ValidateChannels()
        {
            foreach (ChannelResource item in RawSlackChannelResources)
            {
                // A row is flagged when another row of the full list has the same target name,
                // when the team already has a channel with that name (case-insensitive), or when
                // the name is "General". Rows hidden by a filter are compared too. For example,
                // two rows both named "dev" give a count of 2, and both are flagged.
                item.IsDuplicateChannelName = ((RawSlackChannelResources.Count(s => s.DestName.EqualInvariant(item.DestName)) > 1)
                    || (_teamChannelNames?.Count(channel => channel.EqualInvariant(item.DestName, StringComparison.InvariantCultureIgnoreCase)) > 0)
                                                  || item.DestName.EqualInvariant("General")) ? true : false;

                // Name-rule errors go into ErrorMessage, separately from the duplicate flag.
                ValidateChannelNames(item);
            }
        }

        public void MigrateChecked(ChannelResource channelResource)
        {
            // Runs after a row's migrate box is toggled; the guard makes it a no-op while a bulk
            // update is running.
            if (_isInProcess == false)
            {
                try
                {
                    SetBusy(true);
                    _isInProcess = true;

                    // Duplicate flags and name errors are recomputed for every row, hidden ones too,
                    // because checking a row can change which names collide.
                    ValidateChannels();

                    UpdateActionMessage(channelResource);

                    // Refreshes the select-all boxes and the selected count from the new row
                    // state.
                    this.SetSelectAllChecked();
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    _isInProcess = false;
                    SetBusy(false);
                }
            }
        }
        public void OnDestNameTextChanged(ChannelResource channelResource)
        {
            if (CanEditRows)
            {

                // Only rows marked to migrate get a new duplicate flag, though the count compares
                // against every row in the full list. If a marked row is renamed to match an
                // unmarked row "ops", the marked row is flagged while "ops" keeps its old flag.
                foreach (var item in RawSlackChannelResources.Where(s => s.CanMigrate == true))
                {
                    item.IsDuplicateChannelName = ((RawSlackChannelResources.Count(s => s.DestName.EqualInvariant(item.DestName)) > 1)
                    || (_teamChannelNames?.Count(channel => channel.EqualInvariant(item.DestName, StringComparison.InvariantCultureIgnoreCase)) > 0)
                                                  || item.DestName.EqualInvariant("General")) ? true : false;


                }
                // Name rules are rechecked only for the edited row.
                ValidateChannelNames(channelResource);
            }

            // The description is rebuilt even when editing is disabled.
            UpdateActionMessage(channelResource);
        }

        public void ClearSearchText()
        {
            // Only non-empty text is reset; then the select-all boxes are recomputed for the
            // current view.
            if (!string.IsNullOrEmpty(SearchText)) SearchText = string.Empty;
            SetSelectAllChecked();
        }

        public void ValidateChannelNames(ChannelResource channel)
        {
            // Only leading whitespace is removed, so trailing spaces count toward the 50-character
            // limit.
            string result = channel.DestName.TrimStart();
            bool isError = false;
            string message = "Channel name";

            if (string.IsNullOrEmpty(result))
            {
                message += " is required ";
                isError = true;
            }
            if (result.Length > 50)
            {
                // Each later failure is joined with "and"; a 55-character name starting with "_"
                // yields "Channel name cannot exceed 50 characters and can't start with an (_) or
                // (.) and can`t end with (.) ".
                if (isError) message += "and";
                message += " cannot exceed 50 characters ";
                isError = true;
            }
            if (result.EndsWith(".") || result.StartsWith(".") || result.StartsWith("_"))
            {
                if (isError) message += "and";
                message += " can't start with an (_) or (.) and can`t end with (.) ";
                isError = true;
            }

            if (TeamsConstant.RestrictedChannelNames.Any(l => result.EqualInvariant(l)))
            {
                if (isError) message += "and";
                message += " can't be any of the following blocked keywords: forms, CON, CONIN$, CONOUT$, PRN, AUX, NUL, COM0 to COM9, LPT0 to LPT9, desktop.ini, _vti";
                isError = true;
            }
            if (TeamsConstant.ChannelBlockedCharacters.Any(s => result.Contains(s)))
            {

                if (isError) message += "and";
                message += " doesn't support following characters: ~#%&*{}+/\\:<>?|'\"..";
                isError = true;
            }
            // An empty ErrorMessage marks the name valid; Save, HasInvalidResourceNames and the
            // Unsupported view all test for that.
            if (!isError) message = string.Empty;
            channel.ErrorMessage = message;
        }

        public void Save()
        {
            // Rows marked to migrate in the full list are checked here, including rows hidden by a filter.
            // HasInvalidResourceNames checks every row in the full list.
            if (RawSlackChannelResources.Where(s => s.CanMigrate == true).All(s => string.IsNullOrEmpty(s.ErrorMessage)))
            {
                // The dialog closes only when no error is found, through a message addressed to
                // the parent view model; the duplicate flag alone does not block it.
                HasErrors = false;

                this.EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(this.ParentViewModelId, typeof(SlackChannelConfigurationViewModel)));
            }
            else
            {
                // Errors keep the dialog open and raise HasErrors.
                HasErrors = true;
            }
        }

        public void Close()
        {
            // Unlike Save, sends the close message with an extra true argument and without
            // checking any row.
            this.EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(this.ParentViewModelId, typeof(SlackChannelConfigurationViewModel), true));
        }

        public bool HasInvalidResourceNames()
        {
            // Only rows marked to migrate are tested, and only on ErrorMessage;
            // IsDuplicateChannelName is not read.
            return this.RawSlackChannelResources.Where(s => s.CanMigrate == true).Any(s => !string.IsNullOrEmpty(s.ErrorMessage));
        }

        public void SelectedViewChanged(bool isfromSearch = false)
        {
            try
            {
                SetBusy(true);
                // A change from the view selector clears the search text with _isSearchDisabled
                // set, so SearchTextChanged ignores it and no delayed search starts.
                if (!isfromSearch)
                {
                    _isSearchDisabled = true;
                    this.SearchText = string.Empty;
                    _isSearchDisabled = false;
                }
                // Each case rebuilds from the full list sorted by display name: Unsupported shows
                // rows with a name error, Duplicated shows rows with the duplicate flag; any other
                // value leaves the shown rows as they were.
                switch (SelectedViewItemType)
                {
                    case ViewItemType.AllItems:
                        ChannelResources = new BindableCollection<ChannelResource>(RawSlackChannelResources.OrderBy(s => s.Resource.DisplayName));
                        break;
                    case ViewItemType.Unsupported:
                        ChannelResources = new BindableCollection<ChannelResource>(RawSlackChannelResources.Where(s => !string.IsNullOrEmpty(s.ErrorMessage)).OrderBy(s => s.Resource.DisplayName));
                        break;
                    case ViewItemType.Duplicated:
                        ChannelResources = new BindableCollection<ChannelResource>(RawSlackChannelResources.Where(s => s.IsDuplicateChannelName).OrderBy(s => s.Resource.DisplayName));
                        break;
                }
                HasItems = ChannelResources.Count > 0;
                // MigrateAllChecked is recomputed again by SetSelectAllChecked just below; the
                // guard keeps bulk handlers idle meanwhile.
                if (_isInProcess == false)
                {
                    _isInProcess = true;
                    MigrateAllChecked = ChannelResources.All(s => s.CanMigrate == true);
                    _isInProcess = false;
                }
                this.SetSelectAllChecked();
            }
            catch (Exception ex)
            {
                MigrationBaseFactory.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                SetBusy(false);

            }
        }

        public void NavigateToNextScreen()
        {
            // With no row marked to migrate nothing happens, not even an error flag.
            if (RawSlackChannelResources.Any(c => c.CanMigrate == true))
            {
                if (!HasInvalidResourceNames())
                {
                    // Only the selector value is reset; the shown rows are not rebuilt here.
                    SelectedViewItemType = ViewItemType.AllItems;
                    HasErrors = false;
                    // Published on the calling thread, unlike the busy and close messages, which
                    // go to the UI thread.
                    this.EventAggregator.PublishOnCurrentThread(new NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId });
                }
                else
                {
                    HasErrors = true;
                }
            }
        }
    }
}
