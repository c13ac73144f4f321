/*
 * Lets the user browse and pick tenant groups fetched for a MicrosoftConnection. FetchTeamsAsync
 * loads them on a background thread into _rawResources, the unfiltered source, and shows a
 * name-sorted copy in Resources. SearchResources rebuilds Resources from _rawResources each time
 * the debounced search fires. A 650 ms System.Timers.Timer delays filtering until typing pauses.
 * Selection and navigation reach the parent screen as EventAggregator messages tagged with
 * ParentViewModelId, and FetchTeamsAsync must run before any search because filtering reads
 * _rawResources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading.Tasks;
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.Services.Factory;
using ToastNotifications.Core;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.Services;
using ToastNotifications.Messages;
using Cyrenex.SPMigrator.SKModels;
using System.Data;
using SKModels = Cyrenex.SPMigrator.SKModels;
using Helper = Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Factory = Cyrenex.SPMigrator.Services.Factory;
using System.Security.Cryptography;
using NormeZo;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.ResourceExplorer
{
    public class ResourceExplorerViewModel : BaseWidgetScreen
    {
        #region ViewModel Properties

        /// <summary>
        /// The collection is replaced wholesale rather than edited, so the setter's notification is
        /// what refreshes the bound list.
        /// </summary>
        private BindableCollection<ResourceNode> resources;
        public BindableCollection<ResourceNode> Resources
        {
            get { return resources; }
            set
            {
                resources = value;
                NotifyOfPropertyChange(() => Resources);
            }
        }

        /// <summary>
        /// Kept in the order the provider returned it; search results and a cleared search are
        /// built from this list in that order, not in the name order set after fetching.
        /// </summary>
        private List<ResourceNode> _rawResources;

        private ResourceNode selectedTeam;
        public ResourceNode SelectedTeam
        {
            get { return selectedTeam; }
            set
            {
                selectedTeam = value;
                NotifyOfPropertyChange(() => SelectedTeam);
            }
        }

        /// <summary>
        /// OnItemSelected clears and refills this list in place, which raises no SelectedTeams
        /// change notification; only assigning the property does.
        /// </summary>
        private List<ResourceNode> selectedTeams = new List<ResourceNode>();

        public List<ResourceNode> SelectedTeams
        {
            get { return selectedTeams; }
            set
            {
                selectedTeams = value;
                NotifyOfPropertyChange(() => SelectedTeams);
            }
        }

        private MicrosoftConnection connection;

        public MicrosoftConnection Connection
        {
            get { return connection; }
            set
            {
                connection = value;
                NotifyOfPropertyChange(() => Connection);
            }
        }



        /// <summary>
        /// Debounce timer, created in the constructor but not started until the search text
        /// changes.
        /// </summary>
        private Timer delayTimer;
        /// <summary>
        /// Ensures DelayTimer_Elapsed is attached only once, so one timeout triggers one search.
        /// </summary>
        private bool _isFirstTimeSearched = false;
        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set { searchText = value; NotifyOfPropertyChange(() => SearchText); }
        }

        private bool hasItems;
        public bool HasItems
        {
            get { return hasItems; }
            set { hasItems = value; NotifyOfPropertyChange(() => HasItems); }
        }


        #endregion ViewModel Properties
        /// <summary>
        /// Screen number published for forward navigation; the bool overload of
        /// NavigateToNextScreen publishes this value minus two.
        /// </summary>
        private int _nextScreenNumber;
        private bool _isContentMigration;
        private bool allowMultiResourceSelection;

        public bool AllowMultiResourceSelection
        {
            get { return allowMultiResourceSelection; }
            set
            {
                allowMultiResourceSelection = value;
                NotifyOfPropertyChange(() => AllowMultiResourceSelection);
            }
        }


        #region Constructor

        public ResourceExplorerViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory,
         Guid parentId, MicrosoftConnection microsoftUser, int nextScreenNumber, bool isContentMigration = false) : base(eventAggregator, migrationBaseFactory, parentId)
        {
            _nextScreenNumber = nextScreenNumber;
            delayTimer = new Timer(650);
            ParentViewModelId = parentId;
            _isContentMigration = isContentMigration;
            // Content migration limits the list to a single selection; every other mode allows
            // several.
            AllowMultiResourceSelection = !_isContentMigration;
            Connection = microsoftUser;
        }

        #endregion Constructor
        /// <summary>
        /// The busy indicator stays on until finally runs, whether loading succeeds or fails, and
        /// the using block disposes the provider after its groups are converted.
        /// </summary>
        public async Task FetchTeamsAsync()
        {
            try
            {
                SetBusy(true, "");
                using (var teamProvider = MigrationBaseFactory.GetInstance<ITeamsDataProvider>())
                {
                    // GetGroups runs through Task.Run so the UI thread stays responsive; each
                    // group becomes a ResourceNode through ConvertToResource.
                    _rawResources = (await Task.Run(() => teamProvider.GetGroups(Connection)))
                        .Select(ConvertToResource).ToList();
                    Resources = new BindableCollection<ResourceNode>(_rawResources.OrderBy(s => s.Resource.Name));
                    // The first item of the sorted list becomes the initial selection; an empty
                    // result leaves SelectedTeam unchanged.
                    if (_rawResources.Count > 0)
                    {
                        SelectedTeam = Resources.FirstOrDefault();
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and published as an ExceptionPublishMessage instead of being
                // rethrown.
                MigrationBaseFactory.MigrationConfig.Logger.LogException(exception);
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage() { ViewModelId = MigrationConfig.Id, Exception = exception, ExceptionMsg = SKHelper.GetExceptionMessage(exception) });
            }
            finally
            {
                SetBusy(false);
                // If loading failed before Resources was ever set, Resources is null, the lifted
                // comparison null > 0 is false, and HasItems becomes false.
                HasItems = Resources?.Count > 0;
            }
        }

        /// <summary>
        /// Maps a tenant group's id, display name, description and mail nickname onto a resource of
        /// node type Team.
        /// </summary>
        private ResourceNode ConvertToResource(SKTenantGroup skTenantGroup)
        {
            var resource = new Resource()
            {
                ID = skTenantGroup.Id,
                Name = skTenantGroup.DisplayName,
                Description = skTenantGroup.Description,
                InternalName = skTenantGroup.MailNickName,
                NodeType = SharePointSiteObject.Team
            };
            // A node starts selected when the group's Visibility matches "public" under
            // EqualInvariant.
            var node = new ResourceNode(resource)
            {
                IsSelected = skTenantGroup.Visibility.EqualInvariant("public")
            };
            return node;
        }

        public void OnItemDoubleClick(ResourceNode resource)
        {
            if (resource != null)
            {
                if (MigrationConfig.MigrationModule == MigrationModule.TeamsMigration)
                {
                    SetBusy(true, "");
                    SetBusy(false);
                }
            }
        }
        

        /// <summary>
        /// Every selected item must be a ResourceNode, or Cast throws. An empty selection clears
        /// the list and sets SelectedTeam to null.
        /// </summary>
        public void OnItemSelected(System.Collections.IList selectedItems)
        {
            SelectedTeams.Clear();
            SelectedTeams.AddRange(selectedItems.Cast<ResourceNode>());
            SelectedTeam = SelectedTeams.FirstOrDefault();

            if (MigrationConfig.MigrationModule == MigrationModule.TeamsMigrationContent)
            {
                // In content migration, each selection change tells the parent to reset team
                // values for screen 2.
                EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage() { CurrentScreenNumber = 2, ViewModelId = ParentViewModelId });
            }
        }

        

        /// <summary>
        /// The text argument is not used for filtering; SearchResources reads the SearchText
        /// property when the timer fires.
        /// </summary>
        public void SearchTextChanged(string text)
        {

            if (!_isFirstTimeSearched)
            {
                delayTimer.Elapsed += DelayTimer_Elapsed;
                _isFirstTimeSearched = true;
            }
            // Starting an idle timer begins the 650 ms wait; a running timer is toggled off and on
            // to restart the countdown. Typing "fin" with under 650 ms between keys therefore runs
            // one search, after the last key.
            if (!delayTimer.Enabled)
            {
                delayTimer.Enabled = true;
            }
            else
            {
                // AutoReset false makes the restarted timer fire only once.
                delayTimer.AutoReset = false;
                delayTimer.Enabled = false;
                delayTimer.Enabled = true;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the search below runs off
        /// the UI thread.
        /// </summary>
        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            delayTimer.Enabled = false;
            SearchResources();
        }

        public void NavigateToNextScreen()
        {
            // Empties the search box before moving on; ClearSearchText assigns only when text is
            // present.
            ClearSearchText();
            EventAggregator.PublishOnCurrentThread(new NavigationMessage() { ScreenNumber = _nextScreenNumber, ViewModelId = ParentViewModelId });
        }

        /// <summary>
        /// Skips the assignment when the text is already empty, which avoids a redundant change
        /// notification.
        /// </summary>
        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
                SearchText = string.Empty;
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless overload above, so this one runs
        /// only when a bool is passed; it publishes _nextScreenNumber - 2, e.g. screen 1 when the
        /// next screen is 3.
        /// </summary>
        public void NavigateToNextScreen(bool isPrevious = false)
        {
            EventAggregator.PublishOnCurrentThread(new NavigationMessage() { ScreenNumber = _nextScreenNumber - 2, ViewModelId = ParentViewModelId });
        }

        public void SearchResources()
        {
            // Stops any pending timer so a direct call is not followed by a second, timer-driven
            // search.
            delayTimer.Enabled = false;

            if (!string.IsNullOrEmpty(SearchText))
            {
                // Keeps nodes whose name contains the search text, ignoring case under the
                // invariant culture, so "fin" matches "Finance" and "Refinery"; nodes with no
                // resource or an empty name are dropped.
                Resources = new BindableCollection<ResourceNode>(_rawResources.Where(c =>
                c.Resource != null && !string.IsNullOrEmpty(c.Resource.Name) &&
                         c.Resource.Name.Contains(SearchText, StringComparison.InvariantCultureIgnoreCase)));
            }
            else
            {
                Resources = new BindableCollection<ResourceNode>(_rawResources);
            }
            HasItems = Resources.Count > 0;
        }
    }
}
