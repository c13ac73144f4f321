/*
 * Lets the user choose how each SharePoint library and list of a site is carried into a Teams
 * team, and checks the names they give before moving on. The async Initialize loads the lists with
 * their sizes, wraps each one in a TeamLibraryItem, and splits them into LibraryItems and
 * ListItems. _rawTeamLibraryItems keeps the full set, and the two bound collections are rebuilt
 * from it when the search text or the tab changes. Search waits 650 ms after the last keystroke
 * before filtering. Selection handlers revalidate one item and work out whether anything still
 * migrates. When IsNewTeamCreated is true, items are built from SkChannels, so
 * FetchTeamChannelsAsync has to finish before Initialize runs.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Task = System.Threading.Tasks.Task;
using Timer = System.Timers.Timer;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    /// <summary>
    /// Uses EventAggregator, MigrationBaseFactory, MigrationConfig, SearchText, HasErrors,
    /// NextScreenNumber and ParentViewModelId from BaseWidgetScreen, since none of them is declared
    /// in this class.
    /// </summary>
    public class ListLibraryConfigurationViewModel : BaseWidgetScreen
    {
        /// <summary>
        /// Lists the migration modes offered for libraries. The first entry left after the
        /// constructor's removals becomes each library's default in the async Initialize.
        /// </summary>
        private BindableCollection<SPObjectMigrateAs> spObjects;
        public BindableCollection<SPObjectMigrateAs> SPObjects
        {
            get => spObjects;
            set
            {
                spObjects = value;
                NotifyOfPropertyChange(() => SPObjects);
            }
        }
        /// <summary>
        /// Holds the destination team's channels, filled by FetchTeamChannelsAsync. It supplies the
        /// default channel for new items and the instances that FillSelectedChannel rebinds to.
        /// </summary>
        private BindableCollection<SKChannel> skChannels;
        public BindableCollection<SKChannel> SkChannels
        {
            get => skChannels;
            set
            {
                skChannels = value;
                NotifyOfPropertyChange(() => SkChannels);
            }
        }
        /// <summary>
        /// The library rows shown on screen. Search replaces the whole collection instead of
        /// editing it, so the setter's notification is what refreshes the view.
        /// </summary>
        private BindableCollection<TeamLibraryItem> libraryItems;
        public BindableCollection<TeamLibraryItem> LibraryItems
        {
            get => libraryItems;
            set
            {
                libraryItems = value;
                NotifyOfPropertyChange(() => LibraryItems);
            }
        }
        /// <summary>
        /// The list rows shown on screen, replaced as a whole in the same way as LibraryItems.
        /// </summary>
        private BindableCollection<TeamLibraryItem> listItems;
        public BindableCollection<TeamLibraryItem> ListItems
        {
            get => listItems;
            set
            {
                listItems = value;
                NotifyOfPropertyChange(() => ListItems);
            }
        }
        private GeneralSettingsViewModel generalSettingsViewModel;
        public GeneralSettingsViewModel GeneralSettingsViewModel
        {
            get => generalSettingsViewModel;
            set
            {
                generalSettingsViewModel = value;
                NotifyOfPropertyChange(() => GeneralSettingsViewModel);
            }
        }
        /// <summary>
        /// Starts collapsed. Only OpenGeneralSettings and CloseGeneralSettings change it.
        /// </summary>
        private Visibility generalSettingsViewModelVisibility = Visibility.Collapsed;
        public Visibility GeneralSettingsViewModelVisibility
        {
            get => generalSettingsViewModelVisibility;
            set
            {
                generalSettingsViewModelVisibility = value;
                NotifyOfPropertyChange(() => GeneralSettingsViewModelVisibility);
            }
        }
        /// <summary>
        /// SearchResources treats index 0 as the library tab and any other index as the list tab.
        /// The setter runs SelectedTabChanged before notifying, so switching tabs clears an active
        /// search first.
        /// </summary>
        private int selectedTabIndex;
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                selectedTabIndex = value;
                SelectedTabChanged();
                NotifyOfPropertyChange(() => SelectedTabIndex);
            }
        }
        private bool isNewTeamCreated;
        public bool IsNewTeamCreated
        {
            get => isNewTeamCreated;
            set
            {
                isNewTeamCreated = value;
                NotifyOfPropertyChange(() => IsNewTeamCreated);
            }
        }
        private SPListMigrateAs selectedSPObjectMigratedAs;
        public SPListMigrateAs SelectedSPObjectMigrateAs
        {
            get => selectedSPObjectMigratedAs;
            set
            {
                selectedSPObjectMigratedAs = value;
                NotifyOfPropertyChange(() => SelectedSPObjectMigrateAs);
            }
        }
        /// <summary>
        /// Filled in the constructor with every value of the SPListMigrateAs enum, in declaration
        /// order.
        /// </summary>
        private BindableCollection<SPListMigrateAs> sPListMigrateAs;
        public BindableCollection<SPListMigrateAs> SPListMigrateAs
        {
            get => sPListMigrateAs;
            set
            {
                sPListMigrateAs = value;
                NotifyOfPropertyChange(() => SPListMigrateAs);
            }
        }
        /// <summary>
        /// Keeps the site URL last passed to the async Initialize.
        /// </summary>
        private string _destUrl;
        private bool hasLibraries;
        public bool HasLibraries
        {
            get => hasLibraries;
            set
            {
                hasLibraries = value;
                NotifyOfPropertyChange(() => HasLibraries);
            }
        }
        private bool hasLists;
        public bool HasLists
        {
            get => hasLists;
            set
            {
                hasLists = value;
                NotifyOfPropertyChange(() => HasLists);
            }
        }

        private string newOrExistingChannelName;
        public string NewOrExistingChannelName
        {
            get => newOrExistingChannelName;
            set
            {
                newOrExistingChannelName = value;
                NotifyOfPropertyChange(() => NewOrExistingChannelName);
            }
        }

        /// <summary>
        /// Debounce timer for search. It is created in the constructor but stays stopped until
        /// SearchTextChanged enables it.
        /// </summary>
        private Timer delayTimer;

        /// <summary>
        /// Makes sure the Elapsed handler is attached only on the first search, so repeated calls
        /// don't run SearchResources several times per tick.
        /// </summary>
        private bool _isFirstTimeSearched = false;

        private bool hasLibraryItems;
        public bool HasLibraryItems
        {
            get => hasLibraryItems;
            set
            {
                hasLibraryItems = value;
                NotifyOfPropertyChange(() => HasLibraryItems);
            }
        }

        /// <summary>
        /// The full, unfiltered item set. Filtered collections hold the same item objects, so edits
        /// made while a search is active remain after the search is cleared.
        /// </summary>
        public List<TeamLibraryItem> _rawTeamLibraryItems;
        private bool isFromSettings;
        public bool IsFromSettings
        {
            get => isFromSettings;
            set
            {
                isFromSettings = value;
                NotifyOfPropertyChange(() => IsFromSettings);
            }
        }
        /// <summary>
        /// Starts true so NavigateToNextScreen works before any selection has changed.
        /// SendMessageToReset recomputes it.
        /// </summary>
        private bool isAnyItemMigrating = true;
        public bool IsAnyItemMigrating
        {
            get
            {
                return isAnyItemMigrating;
            }
            set
            {
                isAnyItemMigrating = value;
                NotifyOfPropertyChange(() => IsAnyItemMigrating);
            }
        }

        /// <summary>
        /// Copies MigrationConfig from the factory, builds the option lists, and creates the 650 ms
        /// timer without starting it.
        /// </summary>
        public ListLibraryConfigurationViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory,
            Guid parentId, bool isNewTeamCreated, int nextScreenNumber) 
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            NextScreenNumber = nextScreenNumber;
            // Builds the option list from every enum value, in declaration order.
            SPObjects = new BindableCollection<SPObjectMigrateAs>(System.Enum.GetValues(typeof(SPObjectMigrateAs)).Cast<SPObjectMigrateAs>().ToList());
            SPListMigrateAs = new BindableCollection<SPListMigrateAs>(System.Enum.GetValues(typeof(SPListMigrateAs)).Cast<SPListMigrateAs>().ToList());
            delayTimer = new Timer(650);
            IsNewTeamCreated = isNewTeamCreated;

            // For an existing team, the tab and new-channel modes are removed, so neither they nor
            // a default based on them can be picked.
            if (!IsNewTeamCreated)
            {
                SPObjects.Remove(SPObjectMigrateAs.MigrateToTab);
                SPObjects.Remove(SPObjectMigrateAs.CreateNewChannel);
            }
        }

        /// <summary>
        /// Asks the list helper for the site's lists with sizes through the source connection, then
        /// maps each one through CreateTeamLibraryItem. The helper is disposed once the list has
        /// been built.
        /// </summary>
        private async Task<List<TeamLibraryItem>> GetLibrariesAndListAsync(string siteUrl)
        {
            using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
            {
                return (await listHelper.GetListsWithSize(MigrationConfig.SourceConnection, siteUrl))
                    .Select(CreateTeamLibraryItem)
                    .ToList();
            }
        }

        /// <summary>
        /// Loads and splits the site's items, then validates their names. Any failure is reported
        /// instead of thrown, and the collections keep whatever they held before.
        /// </summary>
        public async Task Initialize(string siteUrl, string channelName)
        {
            try
            {
                _destUrl = siteUrl;
                using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
                {
                    _rawTeamLibraryItems = await GetLibrariesAndListAsync(siteUrl);

                    var libItems = new List<TeamLibraryItem>();
                    var listItems = new List<TeamLibraryItem>();

                    foreach(var item in _rawTeamLibraryItems)
                    {
                        // Every item starts with the first option remaining in SPObjects, so the
                        // constructor's removals decide this default.
                        item.SPObjectMigrateAs = SPObjects.FirstOrDefault();
                        item.ParentChannelName = channelName;
                        // Anything that is not a Library goes to ListItems here. The other
                        // Initialize overload and the search filters keep only GenericList
                        // objects.
                        if (item.SKListBase.SPSiteObject == SharePointSiteObject.Library)
                        {
                            libItems.Add(item);
                        }
                        else
                        {
                            listItems.Add(item);
                        }
                    }
                    LibraryItems = new BindableCollection<TeamLibraryItem>(libItems);
                    ListItems = new BindableCollection<TeamLibraryItem>(listItems);

                    // Runs after both collections are assigned, because library validation reads
                    // LibraryItems to scan for duplicate names.
                    ValidateNames();

                    HasLibraries = LibraryItems.Count > 0;
                    HasLists = ListItems.Count > 0;
                }
            }
            catch (Exception except)
            {
                // Sends the exception to the UI with the configuration's Id, then logs it.
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage
                {
                    ViewModelId = MigrationConfig.Id,
                    Exception = except,
                    ExceptionMsg = SKHelper.GetExceptionMessage(except)
                });

                MigrationConfig.Logger.LogException(except, "");
            }
        }

        /// <summary>
        /// Validates each library with the rules of its mode, then each list.
        /// </summary>
        private void ValidateNames()
        {
            foreach (var library in LibraryItems)
            {
                ValidateLibraryName(library);
            }
            foreach (var list in ListItems)
            {
                ValidateListName(list);
            }
        }

        /// <summary>
        /// Reuses items prepared earlier, keeping their chosen modes and names. Names are not
        /// revalidated here, and channels are rebound only if SkChannels is already loaded.
        /// </summary>
        public void Initialize(List<TeamLibraryItem> teamLibraryItems)
        {
            _rawTeamLibraryItems = teamLibraryItems;
            LibraryItems = new BindableCollection<TeamLibraryItem>(teamLibraryItems.Where(s => s.SKListBase.SPSiteObject == SharePointSiteObject.Library));
            ListItems = new BindableCollection<TeamLibraryItem>(teamLibraryItems.Where(s => s.SKListBase.SPSiteObject == SharePointSiteObject.GenericList));
            HasLibraries = LibraryItems.Count > 0;
            HasLists = ListItems.Count > 0;

            if (SkChannels != null && SkChannels.Count > 0)
            {
                FillSelectedChannel();
            }
        }

        /// <summary>
        /// Replaces each item's SelectedChannel with the instance in SkChannels that has the same
        /// Id, so selectors bound to SkChannels can match it. If no channel matches, the selection
        /// becomes null.
        /// </summary>
        private void FillSelectedChannel()
        {
            foreach (var item in LibraryItems.Where(s => s.SelectedChannel != null))
            {
                item.SelectedChannel = SkChannels.FirstOrDefault(s => s.Id == item.SelectedChannel.Id);
            }
        }

        /// <summary>
        /// Loads the channels through the first Microsoft destination connection. Errors are only
        /// logged, and SkChannels keeps its previous value.
        /// </summary>
        public async Task FetchTeamChannelsAsync(string teamId)
        {
            try
            {
                using (var teamProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    SkChannels = new BindableCollection<SKChannel>(await teamProvider.GetChannels(MigrationConfig.DestinationConnection.MicrosoftConnections.FirstOrDefault(),
                        teamId, false));
                }
            }
            catch (Exception except)
            {
                MigrationConfig.Logger.LogException(except, "");
            }
        }

        /// <summary>
        /// CustomName starts as the source title and is what validation checks. The size is
        /// converted to display text, and a new team gets its first channel preselected.
        /// </summary>
        private TeamLibraryItem CreateTeamLibraryItem(SKListBase skListBase)
        {
            return new TeamLibraryItem()
            {
                SKListBase = skListBase,
                CustomName = skListBase.Title,
                TotalSize = WPF.App.Helper.FileSizeConverter.SizeConverter(skListBase.Size),
                FilesCount = skListBase.ItemCount,
                SelectedChannel = IsNewTeamCreated ? SkChannels.FirstOrDefault() : null                
            };
        }

        /// <summary>
        /// Does nothing when every item is set to merge. Otherwise it closes the settings panel and
        /// either publishes navigation to NextScreenNumber or sets HasErrors.
        /// </summary>
        public void NavigateToNextScreen()
        {
            if (IsAnyItemMigrating)
            {
                CloseGeneralSettings();
                if (IsNamesValid())
                {
                    EventAggregator.PublishOnUIThread(new NavigationMessage
                    {
                        ScreenNumber = NextScreenNumber,
                        ViewModelId = ParentViewModelId
                    });
                }
                else
                {
                    HasErrors = true;
                }
            }
        }
        /// <summary>
        /// Only assigns when there is text, so an empty search doesn't trigger another change.
        /// </summary>
        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
                SearchText = string.Empty;
        }
        /// <summary>
        /// Items set to MergeToLibrary are skipped. Any other item with a non-empty ErrorMessage
        /// makes the result false. Lists are filtered by their SPObjectMigrateAs value, not by
        /// SPListMigrateAs.
        /// </summary>
        private bool IsNamesValid()
        {
            return !(ListItems.Where(s => s.SPObjectMigrateAs != SPObjectMigrateAs.MergeToLibrary).Any(s => !string.IsNullOrEmpty(s.ErrorMessage)) ||
                        LibraryItems.Where(s => s.SPObjectMigrateAs != SPObjectMigrateAs.MergeToLibrary).Any(s => !string.IsNullOrEmpty(s.ErrorMessage)));
        }
        /// <summary>
        /// Revalidates the changed list, then works out again whether anything still migrates.
        /// </summary>
        public void OnListSelectionChanged(TeamLibraryItem item)
        {
            ValidateListName(item);
            SendMessageToReset();
        }
        private void SendMessageToReset()
        {
            // True if any library is not MergeToLibrary or any list is not MergeToList. For
            // example, two merged libraries and one merged list give false, and the reset message
            // is published.
            IsAnyItemMigrating = LibraryItems.Any(s=>s.SPObjectMigrateAs != SPObjectMigrateAs.MergeToLibrary) || ListItems.Any(s => s.SPListMigrateAs != SKModels.Teams.SPListMigrateAs.MergeToList);
            if (!IsAnyItemMigrating)
                EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage() { CurrentScreenNumber = 5, ViewModelId = ParentViewModelId });
        }
        /// <summary>
        /// Merged lists are not checked. Otherwise each failed rule adds a clause, joined by "and".
        /// isMultipe records whether at least one rule failed.
        /// </summary>
        public void ValidateListName(TeamLibraryItem item)
        {
            if (item.SPListMigrateAs == SKModels.Teams.SPListMigrateAs.MergeToList)
            {
                item.ErrorMessage = string.Empty; return;
            }
            bool isMultipe = false;
            // TrimStart with an empty array removes leading white space, so a name of only spaces
            // counts as empty.
            var name = item.CustomName.TrimStart(Array.Empty<char>());
            var errorMessage = "List name";
            if (string.IsNullOrEmpty(name))
            {
                errorMessage += " is required ";
                isMultipe = true;
            }            
            // A 300-character name gives "List name can't exceed 255 characters ". An empty name
            // also fails the first check and gets "and" before this clause.
            if (name.Length > 255)
            {
                if (isMultipe)
                    errorMessage += "and";
                errorMessage += " can't exceed 255 characters ";
                isMultipe = true;
            }
            if (TeamsConstant.RestrictedFolderNames.Any(s => name.EqualInvariant(s)))
            {
                if (isMultipe)
                    errorMessage += "and";
                errorMessage += " can't be any of the following blocked keywords: CON,COM0 to COM9,PRN,AUX,LPT0 to LPT9, NUL ";
                isMultipe = true;
            }
            // When no rule failed, the leading "List name" label is dropped so ErrorMessage ends
            // up empty.
            if (!isMultipe)
                errorMessage = string.Empty;
            item.ErrorMessage = errorMessage;
        }
        public void OnLibrarySelectionChanged(TeamLibraryItem item)
        {
            ValidateLibraryName(item);
            SendMessageToReset();
        }
        /// <summary>
        /// The rules depend on the library's mode. In the folder, channel and merge cases, the
        /// method awaits the duplicate scan before assigning ErrorMessage, so its callers resume
        /// before that assignment happens.
        /// </summary>
        public async void ValidateLibraryName(TeamLibraryItem item)
        {
            string error = string.Empty;
            var name = item.CustomName.TrimStart(Array.Empty<char>());
            bool isMultipe = false;

            switch (item.SPObjectMigrateAs)
            {
                // Uses the same three rules as lists. Duplicate names are not checked in this
                // mode, so any old warning is cleared.
                case SPObjectMigrateAs.MigrateToTab:
                    error = "Library name";
                    if (string.IsNullOrEmpty(name))
                    {
                        error += " is required ";
                        isMultipe = true;
                    }
                    if (name.Length > 255)
                    {
                        if (isMultipe)
                            error += "and";
                        error += " can't exceed 255 characters ";
                        isMultipe = true;
                    }
                    if (TeamsConstant.RestrictedFolderNames.Any(s => name.EqualInvariant(s)))
                    {
                        if (isMultipe)
                            error += "and";
                        error += " can't be any of the following blocked keywords: CON,COM0 to COM9,PRN,AUX,LPT0 to LPT9, NUL ";
                        isMultipe = true;
                    }
                    item.WarningMessage = string.Empty;
                    break;
                case SPObjectMigrateAs.MigrateAsFolder:
                    error = "Folder name";
                    if (string.IsNullOrEmpty(name))
                    {
                        error += " is reqiured";
                        isMultipe = true;
                    }
                    // Fails for names that start or end with a period, start with "$", or contain
                    // any character in TeamsConstant.OnlineBlockedCharcters.
                    if (name.StartsWith(".") || name.EndsWith(".") || name.StartsWith("$") || TeamsConstant.OnlineBlockedCharcters.Any(s => name.Contains(s)))
                    {
                        if (isMultipe)
                            error += "and";
                        error += " can't begin or end with a period, or contain any of these characters:/\\<>:*? ";
                        isMultipe = true;
                    }
                    if (TeamsConstant.RestrictedFolderNames.Any(s => name.EqualInvariant(s)))
                    {
                        if (isMultipe)
                            error += "and";
                        error += " can't be any of the following blocked keywords : CON,COM0 to COM9,PRN,AUX,LPT0 to LPT9,_file,_files, .files,_vti_,nul ";
                        isMultipe = true;
                    }
                    // Rechecks duplicate names across all libraries on a pool thread. This only
                    // sets warnings, so a duplicate never blocks navigation.
                    if (LibraryItems != null)
                        await Task.Run(() => ValidateAllChannelNames());
                    break;
                case SPObjectMigrateAs.CreateNewChannel:
                    error = "Channel name";
                    if (string.IsNullOrEmpty(name))
                    {
                        error += " is required ";
                        isMultipe = true;
                    }
                    // Channel names have a 50-character limit, stricter than the 255 used for tabs
                    // and lists.
                    if (name.Length > 50)
                    {
                        if (isMultipe)
                            error += "and";
                        error += " cannot exceed 50 characters ";
                        isMultipe = true;
                    }
                    // Channel names may not start with a period or underscore, or end with a
                    // period.
                    if (name.EndsWith(".") || name.StartsWith(".") || name.StartsWith("_"))
                    {
                        if (isMultipe)
                            error += "and";
                        error += " can't start with an (_) or (.) and can`t end with (.) ";
                        isMultipe = true;
                    }
                    if (TeamsConstant.RestrictedChannelNames.Any(l => name.EqualInvariant(l)))
                    {
                        if (isMultipe)
                            error += "and";
                        error += " can't be any of the following blocked keywords: forms, CON, CONIN$, CONOUT$, PRN, AUX, NUL, COM0 to COM9, LPT0 to LPT9, desktop.ini, _vti";
                        isMultipe = true;
                    }
                    if (TeamsConstant.ChannelBlockedCharacters.Any(s => name.Contains(s)))
                    {
                        if (isMultipe)
                            error += "and";
                        error += " doesn't support following characters: ~#%&*{}+/\\:<>?|'\"..";
                        isMultipe = true;
                    }
                    // Renaming or switching a channel item can create or clear a duplicate on
                    // other items, so every library is rescanned.
                    if (LibraryItems != null)                    
                        await Task.Run(() => ValidateAllChannelNames());

                    break;
                case SPObjectMigrateAs.MergeToLibrary:
                    // A merged library needs no name. Both messages are cleared, and the rescan
                    // updates warnings on items that were duplicates of this one.
                    item.ErrorMessage = item.WarningMessage = string.Empty;
                    if (LibraryItems != null)                    
                        await Task.Run(() => ValidateAllChannelNames());
                    
                    break;
                // Any other mode leaves isMultipe false, which clears ErrorMessage.
                default:
                    break;
            }
            if (!isMultipe)
                error = string.Empty;
            item.ErrorMessage = error;
        }

        /// <summary>
        /// Sets or clears each library's duplicate warning according to its mode. Each count
        /// includes the item itself, so a value above 1 means another item matches.
        /// </summary>
        private void ValidateAllChannelNames()
        {
            foreach (var item in LibraryItems)
            {
                switch (item.SPObjectMigrateAs)
                {
                    case SPObjectMigrateAs.MigrateAsFolder:
                        // Two folder items named "Docs" that share the channel named "General"
                        // each count 2 and both get the warning. Different channels keep them
                        // apart.
                        var duplicateCountFolderTo = 0;
                        if (item.SelectedChannel != null)
                        {
                            duplicateCountFolderTo = LibraryItems.Where(s => s.CustomName.EqualInvariant(item.CustomName) && s.SelectedChannel != null && s.SelectedChannel.DisplayName.EqualInvariant(item.SelectedChannel.DisplayName) && s.SPObjectMigrateAs == SPObjectMigrateAs.MigrateAsFolder).Count();
                        }
                        else
                        {
                            // Without a channel, an item matches every folder item with the same
                            // name, whatever that other item's channel is.
                            duplicateCountFolderTo = LibraryItems.Where(s => s.CustomName.EqualInvariant(item.CustomName) && s.SPObjectMigrateAs == SPObjectMigrateAs.MigrateAsFolder).Count();
                        }
                        if (duplicateCountFolderTo > 1)
                        {

                            item.WarningMessage = "Duplicate Name. Proceeding further will merge both the folders into one.";
                        }
                        else
                        {
                            item.WarningMessage = string.Empty;
                        }
                        break;
                    case SPObjectMigrateAs.CreateNewChannel:
                        // Counts new-channel items with the same name. Naming one "General" also
                        // triggers the warning, even without another match.
                        var duplicateCountChannel = LibraryItems.Where(s => s.CustomName.EqualInvariant(item.CustomName) && s.SPObjectMigrateAs == SPObjectMigrateAs.CreateNewChannel).Count();
                        if (duplicateCountChannel > 1 || item.CustomName.EqualInvariant("General"))
                        {
                            item.WarningMessage = "Duplicate Name. Proceeding further will merge both the channels into one.";
                        }
                        else
                        {
                            item.WarningMessage = string.Empty;
                        }
                        break;
                    case SPObjectMigrateAs.MergeToLibrary:

                        // Merged libraries get no warning or error from the scan.
                        item.WarningMessage = item.ErrorMessage = string.Empty;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Restarts a 650 ms wait on each keystroke. Typing three characters 200 ms apart gives one
        /// search, 650 ms after the last one.
        /// </summary>
        public void SearchTextChanged(string text)
        {
            // Attaches the handler once, on the first call.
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
                // Turning the timer off and on again restarts the full interval. AutoReset false
                // makes that restarted wait fire only once.
                delayTimer.AutoReset = false;
                delayTimer.Enabled = false;
                delayTimer.Enabled = true;
            }
        }

        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stops the timer before searching, since the first start leaves AutoReset at its
            // default and would otherwise fire again. No SynchronizingObject is set, so this runs
            // on a thread pool thread.
            delayTimer.Enabled = false;
            SearchResources();
        }

        public void SearchResources()
        {
            // Stopping the timer cancels a pending debounce when this is called directly.
            delayTimer.Enabled = false;
            // An empty search restores both collections, not only the current tab.
            if (!string.IsNullOrEmpty(SearchText))
            {
                // Only the active tab's collection is filtered. The other tab keeps whatever it
                // showed before.
                if (SelectedTabIndex == 0)
                {
                    LibraryItems = new BindableCollection<TeamLibraryItem>(GetFilteredLIstLibraryItems());
                    HasLibraries = LibraryItems.Count > 0;
                }
                else
                {
                    ListItems = new BindableCollection<TeamLibraryItem>(GetFilteredLIstLibraryItems());
                    HasLists = ListItems.Count > 0;
                }
            }
            else
            {
                FillAllListLibrayItems();
            }
        }

        /// <summary>
        /// Keeps raw items of the active tab's type whose title or URL contains the text, ignoring
        /// case. For example, "doc" matches the title "Shared Documents".
        /// </summary>
        private IEnumerable<TeamLibraryItem> GetFilteredLIstLibraryItems()
        {
            return _rawTeamLibraryItems.Where(s => s.SKListBase.SPSiteObject == (SelectedTabIndex == 0 ? SharePointSiteObject.Library : SharePointSiteObject.GenericList) &&
                ((!string.IsNullOrEmpty(s.SKListBase.Title) && s.SKListBase.Title.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)) || (!string.IsNullOrEmpty(s.SKListBase.Url) && s.SKListBase.Url.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase))));
        }

        /// <summary>
        /// Rebuilds both collections from the raw set. Lists are limited to GenericList objects.
        /// </summary>
        private void FillAllListLibrayItems()
        {
            LibraryItems = new BindableCollection<TeamLibraryItem>(_rawTeamLibraryItems.Where(s => s.SKListBase.SPSiteObject == SharePointSiteObject.Library));
            HasLibraries = LibraryItems.Count > 0;

            ListItems = new BindableCollection<TeamLibraryItem>(_rawTeamLibraryItems.Where(s => s.SKListBase.SPSiteObject == SharePointSiteObject.GenericList));
            HasLists = ListItems.Count > 0;
        }

        public void SelectedTabChanged()
        {
            // A null SearchText also differs from string.Empty, so it too triggers the restore.
            if (SearchText != string.Empty)
            {
                FillAllListLibrayItems();
                SearchText = string.Empty;

            }
        }
        /// <summary>
        /// Clears the search first, so the rows show their full set while the settings panel is
        /// open.
        /// </summary>
        public void OpenGeneralSettings()
        {
            ClearSearchText();
            GeneralSettingsViewModelVisibility = Visibility.Visible;
        }
        /// <summary>
        /// Also called on navigation, so the panel never stays open across screens.
        /// </summary>
        public void CloseGeneralSettings()
        {
            GeneralSettingsViewModelVisibility = Visibility.Collapsed;
        }

    }
}
