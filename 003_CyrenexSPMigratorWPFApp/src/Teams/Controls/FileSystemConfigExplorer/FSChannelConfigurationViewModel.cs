/*
 * A dialog view model that lists channel resources, filters them by search text after a short
 * typing pause, flags duplicate or reserved destination names, and then either closes the dialog
 * or moves to the next screen. RawSlackChannelResources holds every row, and ChannelResources is a
 * filtered copy that is rebuilt from it on each search, so edits to a row appear in both.
 * SearchTextChanged restarts a 600 ms timer, and its Elapsed handler calls SearchResources. Save,
 * HasInvalidResourceNames and NavigateToNextScreen all check the full raw list, so rows hidden by
 * the search still count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using Timer = System.Timers.Timer;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.FileSystemConfigExplorer
{
    public class FSChannelConfigurationViewModel : BaseWidgetScreen
    {
        private Visibility previousBtnVisibility = Visibility.Visible;
        /// <summary>
        /// The full, unfiltered set of rows that every search filters from; it stays unassigned
        /// when the constructor receives a null collection.
        /// </summary>
        public List<ChannelResource> RawSlackChannelResources;
        private BindableCollection<ChannelResource> channelResources;
        /// <summary>
        /// The debounce timer for search; its Elapsed handler is attached lazily on the first
        /// search keystroke, not here.
        /// </summary>
        private Timer _delayTimer;
        /// <summary>
        /// Keeps DelayTimer_Elapsed from being subscribed more than once, since each extra
        /// subscription would run the search again.
        /// </summary>
        private bool _isFirstTimeSearched;
        public FSChannelConfigurationViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory,
            Guid parentId, IReadOnlyCollection<ChannelResource> channelResources, bool isContentMigration, int nextScreenNumber = 0) : base(eventAggregator, migrationBaseFactory,
            parentId)
        {
            // Runs before the option lists and the timer are set up; it fills
            // RawSlackChannelResources, ChannelResources and HasItems.
            PrepareItems(channelResources);
            // Offers every SPObjectMigrateAs value as a choice, in enum declaration order.
            SPObjects = new BindableCollection<SPObjectMigrateAs>(Enum.GetValues(typeof(SPObjectMigrateAs))
                .Cast<SPObjectMigrateAs>().ToList());
            IsContentMigration = isContentMigration;
            // A System.Timers.Timer built with only an interval starts disabled, so nothing fires
            // until SearchTextChanged enables it.
            _delayTimer = new Timer(600);
            NextScreenNumber = nextScreenNumber;
            AddUsersAsMembers = new BindableCollection<AddUsersAsMembers>(Enum.GetValues(typeof(AddUsersAsMembers))
                .Cast<AddUsersAsMembers>().ToList());
        }

        public BindableCollection<ChannelResource> ChannelResources
        {
            get => channelResources;
            set
            {
                channelResources = value;
                NotifyOfPropertyChange(() => ChannelResources);
            }
        }

        public string TeamName { get; set; }
        private BindableCollection<TeamResourceViewModel> teamResources;

        public BindableCollection<TeamResourceViewModel> TeamResources
        {
            get => teamResources;
            set
            {
                teamResources = value;
                NotifyOfPropertyChange(() => TeamResources);
            }
        }

        private bool canEditRows;

        public bool CanEditRows
        {
            get => canEditRows;
            set
            {
                canEditRows = value;
                NotifyOfPropertyChange(() => CanEditRows);
            }
        }

        public Visibility PreviousBtnVisibility
        {
            get => previousBtnVisibility;
            set
            {
                previousBtnVisibility = value;
                NotifyOfPropertyChange(() => PreviousBtnVisibility);
            }
        }

        private bool isContentMigration;

        public bool IsContentMigration
        {
            get => isContentMigration;
            set
            {
                isContentMigration = value;
                NotifyOfPropertyChange(() => IsContentMigration);
            }
        }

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
        private BindableCollection<AddUsersAsMembers> addUsersAsMembers;

        public BindableCollection<AddUsersAsMembers> AddUsersAsMembers
        {
            get => addUsersAsMembers;
            set
            {
                addUsersAsMembers = value;
                NotifyOfPropertyChange(() => AddUsersAsMembers);
            }
        }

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
        /// Builds the bindable list from its own copy, so later filtering replaces ChannelResources
        /// without touching RawSlackChannelResources; each row gets its action message computed up
        /// front.
        /// </summary>
        private void PrepareItems(IReadOnlyCollection<ChannelResource> channelResources)
        {
            if (channelResources == null)
                return;

            RawSlackChannelResources = new List<ChannelResource>(channelResources);

            ChannelResources = new BindableCollection<ChannelResource>(RawSlackChannelResources.ToList());
            foreach (var c in ChannelResources)
            {
                TeamsModuleValidator.UpdateActionMessage(c);
            }

            HasItems = ChannelResources.Count > 0;
        }

        public void UpdateActionMessage(ChannelResource channelResource)
        {
            TeamsModuleValidator.UpdateActionMessage(channelResource);
        }

        /// <summary>
        /// A non-null teamId loads real channels through the first Microsoft destination
        /// connection, disposing the provider afterwards. A null teamId yields a single placeholder
        /// "General" channel. On failure the exception is only logged and SkChannels keeps its
        /// previous value.
        /// </summary>
        public async Task FetchTeamChannelsAsync(string teamId)
        {
            try
            {
                if (teamId != null)
                {
                    using (var teamProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                    {
                        SkChannels = new BindableCollection<SKChannel>(await teamProvider.GetChannels(MigrationConfig
                            .DestinationConnection.MicrosoftConnections.FirstOrDefault(), teamId, false));
                    }
                }
                else
                {
                    SkChannels = new BindableCollection<SKChannel>
                    {
                        new SKChannel(){DisplayName = "General"}
                    };
                }
            }
            catch (Exception e)
            {
                MigrationConfig.Logger.LogException(e);
            }
        }

        /// <summary>
        /// Debounces search: each call restarts the 600 ms countdown, so the search runs 600 ms
        /// after the last keystroke. For example, keystrokes at 0, 200 and 400 ms give one search
        /// at about 1000 ms.
        /// </summary>
        public void SearchTextChanged(string text)
        {
            if (!_isFirstTimeSearched)
            {
                _delayTimer.Elapsed += DelayTimer_Elapsed;
                _isFirstTimeSearched = true;
            }

            if (!_delayTimer.Enabled)
            {
                _delayTimer.Enabled = true;
            }
            else
            {
                // Toggling Enabled off and on restarts the interval from zero instead of letting
                // the earlier countdown finish.
                _delayTimer.AutoReset = false;
                _delayTimer.Enabled = false;
                _delayTimer.Enabled = true;
            }
        }

        /// <summary>
        /// With no SynchronizingObject set, this runs on a thread-pool thread; disabling first
        /// stops a repeat tick while the search runs.
        /// </summary>
        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _delayTimer.Enabled = false;
            SearchResources();
        }

        public void SearchResources()
        {
            try
            {
                // Also cancels any pending debounced run when SearchResources is called directly.
                _delayTimer.Enabled = false;

                // Matching is a case-insensitive substring test on DisplayName, and rows with an
                // empty name never match; "gen" matches "General".
                if (!string.IsNullOrEmpty(SearchText))
                {
                    ChannelResources = new BindableCollection<ChannelResource>(RawSlackChannelResources
                        .Where(c => !string.IsNullOrEmpty(c.Resource.DisplayName) && c.Resource.DisplayName
                            .Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)));
                }
                else
                {
                    // An empty search shows every row again.
                    ChannelResources = new BindableCollection<ChannelResource>(RawSlackChannelResources);
                }

                HasItems = ChannelResources.Count > 0;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Only the visible, filtered rows are compared, so a duplicate hidden by the search is not
        /// counted here. Two rows both named "Sales" are both flagged, and any row named "General"
        /// is always flagged.
        /// </summary>
        public void ValidateChannels()
        {
            foreach (var item in ChannelResources)
            {
                var dupCount = ChannelResources.Count(s => s.DestName.EqualInvariant(item.DestName));
                item.IsDuplicateChannelName = dupCount > 1 || item.DestName.EqualInvariant("General");
                TeamsModuleValidator.ValidateChannelNames(item);
            }
        }

        /// <summary>
        /// Recounts duplicates only when rows are editable, and runs name validation on the edited
        /// row alone. A row not marked for migration has its duplicate flag cleared regardless, and
        /// its action message is always refreshed.
        /// </summary>
        public void OnDestNameTextChanged(ChannelResource channelResource)
        {
            if (CanEditRows)
            {
                // Only rows marked for migration are re-flagged. The counts run over
                // RawSlackChannelResources, which holds every row, including those hidden by the search.
                foreach (var item in RawSlackChannelResources.Where(s => s.CanMigrate))
                {
                    var dupCount = RawSlackChannelResources.Count(s => s.DestName.EqualInvariant(item.DestName));
                    item.IsDuplicateChannelName = dupCount > 1 || item.DestName.EqualInvariant("General");
                }
                TeamsModuleValidator.ValidateChannelNames(channelResource);
            }

            if (!channelResource.CanMigrate)
            {
                channelResource.IsDuplicateChannelName = false;
            }

            TeamsModuleValidator.UpdateActionMessage(channelResource);
        }

        /// <summary>
        /// Assigns only when text is present, so an already empty search is left untouched.
        /// </summary>
        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
                SearchText = string.Empty;
        }

        public void Save()
        {
            // Checks every migrating row, including rows hidden by the search; passes false to the
            // close message, where Close passes true.
            if (RawSlackChannelResources.Where(s => s.CanMigrate).All(s => string.IsNullOrEmpty(s.ErrorMessage)))
            {
                HasErrors = false;
                EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentViewModelId, typeof(FSChannelConfigurationViewModel), false));
            }
            else
            {
                // Leaves the dialog open so the user can correct the rows that still carry an
                // error message.
                HasErrors = true;
            }
        }

        public void Close()
        {
            // Closes without any validation and passes true, unlike Save.
            EventAggregator.PublishOnUIThread(new CloseAddDialogMessage(ParentViewModelId, typeof(FSChannelConfigurationViewModel), true));
        }

        public bool HasInvalidResourceNames()
        {
            // Like Save, this checks the full unfiltered list, so rows hidden by the search
            // still block navigation.
            return RawSlackChannelResources.Where(s => s.CanMigrate).Any(s => !string.IsNullOrEmpty(s.ErrorMessage));
        }

        /// <summary>
        /// Does nothing at all, and leaves HasErrors unchanged, when no row is marked for
        /// migration. Otherwise it sets HasErrors or publishes the navigation message on the
        /// calling thread.
        /// </summary>
        public void NavigateToNextScreen()
        {
            if (RawSlackChannelResources.Any(c => c.CanMigrate))
            {
                if (!HasInvalidResourceNames())
                {
                    HasErrors = false;

                    EventAggregator.PublishOnCurrentThread(new NavigationMessage()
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
    }
}
