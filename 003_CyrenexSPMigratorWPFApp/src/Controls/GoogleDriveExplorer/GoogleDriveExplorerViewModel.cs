/*
 * Drives a browser over a Google Drive for the source side of a migration. It lists one folder at
 * a time through IGoogleDriveService, keeps the path shown to the user in ActiveParent and the
 * folder being listed in CurrentItem, and tracks which rows the grid has selected. Each load
 * replaces rawResources, the unfiltered listing, and copies it into Resources, the observable
 * collection. A search filters rawResources into Resources, and closing the search copies the full
 * listing back. Double-clicking a folder descends into it and RollUp climbs back; both end in
 * LoadResources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Cloud.GoogleDrive;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;

namespace Cyrenex.SPMigrator.WPF.App.Controls.GoogleDriveExplorer
{
    public class GoogleDriveExplorerViewModel : ExplorerViewBase
    {
        #region Private Variables
        
        private BindableCollection<GDItem> _resources;
        private List<GDItem> _selectedResources;
        private GDItem _selectedResource;
        private int _selectedResourcesCount;
        /// <summary>
        /// These backing fields only cache the last computed value: the visibility getters below
        /// recompute from SelectedResources.Count on every read, so a value given to their setters
        /// lasts only until the next read.
        /// </summary>
        private Visibility _selectedItemsVisibility;
        private Visibility _detailsVisibility;
        
        #endregion
        
        #region Public Properties
        
        private IGoogleDriveService GoogleDriveService { get; set; }
        
        public BindableCollection<GDItem> Resources
        {
            get => _resources;
            set
            {
                _resources = value;
                NotifyOfPropertyChange(() => Resources);
            }
        }

        /// <summary>
        /// OnItemSelected fills this list in place, so after the constructor this setter does not
        /// run; the dependent notifications then come from the SelectedResource and
        /// SelectedResourcesCount setters.
        /// </summary>
        public List<GDItem> SelectedResources
        {
            get => _selectedResources;
            set
            {
                _selectedResources = value;
                NotifyOfPropertyChange(() => SelectedResources);
                NotifyOfPropertyChange(() => SelectedResource);
                NotifyOfPropertyChange(() => DetailsVisibility);
                NotifyOfPropertyChange(() => SelectedResourcesCount);
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }
        
        public GDItem SelectedResource
        {
            get => _selectedResource;
            set
            {
                _selectedResource = value;
                NotifyOfPropertyChange(() => SelectedResource);
                NotifyOfPropertyChange(() => DetailsVisibility);
            }
        }
        
        public int SelectedResourcesCount
        {
            get => _selectedResourcesCount;
            set
            {
                _selectedResourcesCount = value;
                NotifyOfPropertyChange(() => SelectedResourcesCount);
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }
        
        /// <summary>
        /// Visible only when more than one row is selected: three rows give Visible, while one row
        /// or none gives Hidden.
        /// </summary>
        public Visibility SelectedItemsVisibility
        {
            get => _selectedItemsVisibility = 
                SelectedResources.Count > 1 ? Visibility.Visible : Visibility.Hidden;
            set
            {
                _selectedItemsVisibility = value;
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }
        
        /// <summary>
        /// Visible only when exactly one row is selected; the SelectedResource and
        /// SelectedResources setters raise its change notice so the view re-reads it.
        /// </summary>
        public Visibility DetailsVisibility
        {
            get => _detailsVisibility = 
                SelectedResources.Count == 1 ? Visibility.Visible : Visibility.Hidden;
            set
            {
                _detailsVisibility = value;
                NotifyOfPropertyChange(() => DetailsVisibility);
            }
        }
        
        /// <summary>
        /// At the root this is a new GDItem with Id "0", which LoadResources hands to the service
        /// as the folder to list; its Parents chain is what RollUp walks upward.
        /// </summary>
        private GDItem CurrentItem { get; set; }
        
        private string loginUsername;
        /// <summary>
        /// UserName (Salutation) - NOT Email Address
        /// </summary>
        public string LoginUserName
        {
            get => loginUsername;
            set
            {
                loginUsername = value;
                NotifyOfPropertyChange(() => LoginUserName);
            }
        }

        public string LoginEmailAddress { get; set; }
        #endregion

        #region Search
        /// <summary>
        /// Holds the full listing of the current folder, with folders first. Search only filters
        /// this list, so a search never reaches other folders.
        /// </summary>
        private List<GDItem> rawResources { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Hands the shared MigrationConfig to the service before the first load. OnViewChanged is
        /// async void, so the first root load runs until its first await and the constructor then
        /// continues.
        /// </summary>
        public GoogleDriveExplorerViewModel(IGoogleDriveService googleDriveService,
            IEventAggregator eventAggregator, IMetroDialogManager dialogManager, Guid parentId, 
            MigrationConfigPackage configPackage) : base(eventAggregator, ExplorerPosition.Source, parentId, configPackage)
        {
            GoogleDriveService = googleDriveService;
            GoogleDriveService.MigrationConfig = MigrationConfig;
            DialogManager = dialogManager;

            SelectedView = CloudView.OwnedByMe;
            OnViewChanged(SelectedView);
            // These assignments run after the first load has started; that load resumes later and
            // adds into whichever Resources and rawResources are current then.
            Resources = new BindableCollection<GDItem>();
            rawResources = new List<GDItem>();
            SelectedResources = new List<GDItem>();
        }
        
        #endregion

        #region Search Section
        /// <summary>
        /// Turns search off and, after a one-second pause with the busy flag set, copies the full
        /// folder listing back into Resources, dropping any filter.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            await Task.Delay(1000);
            Resources = null;
            Resources = new BindableCollection<GDItem>(rawResources);
            HasItems = rawResources?.Count > 0;
            IsBusy = false;
        }

        /// <summary>
        /// Acts only on the Return key with non-blank text. The text is lower-cased in place and
        /// matched as a substring against each row's title, created date, first owner name, last
        /// modifier and modified date; for example, "rep" matches a file titled "Q1 Report".
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            try
            {
                if (Key.Return != e.Key || string.IsNullOrWhiteSpace(SearchText)) return;

                IsBusy = true;
                SearchText = SearchText.ToLower();
                Resources = null;
                // Resources is nulled first, so if the filter throws (for example on a row with a
                // null Title), Resources stays null and the finally block sets HasItems to false.
                Resources = await Task.Run(() => new BindableCollection<GDItem>(rawResources.Where(x =>
                    x.Title.ToLower().Contains(SearchText) ||
                    (x.CreatedDate != null && x.CreatedDate.ToLower().Contains(SearchText)) ||
                    (x.OwnerNames.Count > 0 && x.OwnerNames[0].ToLower().Contains(SearchText)) ||
                    (x.LastModifyingUserName != null && x.LastModifyingUserName.ToLower().Contains(SearchText)) ||
                    (x.ModifiedDate != null && x.ModifiedDate.ToLower().Contains(SearchText)))));
            }
            catch (Exception ex)
            {
                HasItems = false;
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                HasItems = Resources != null && Resources.Count > 0;
                IsBusy = false;
            }
        }
        #endregion
        
        #region User Details
        
        /// <summary>
        /// Fetches the signed-in account on a worker thread. A missing User leaves the email null,
        /// and the same address is also given to the service. Failures are only logged.
        /// </summary>
        public async Task GetCurrentUserDetails()
        {
            try
            {
                var userDetails = await Task.Run(() => GoogleDriveService.GetCurrentUserDetails());
                LoginUserName = userDetails.Name;
                var loginEmailAddress = userDetails.User?.EmailAddress;
                GoogleDriveService.LoginEmailAddress = LoginEmailAddress = loginEmailAddress;
            }
            catch (Exception e)
            {
                MigrationConfig.Logger.LogException(e);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Resets the path to "/" and lists the root. LoadResources reads SelectedView to decide
        /// whether to list a shared drive, so SelectedView must be set before this runs.
        /// </summary>
        public async void OnViewChanged(CloudView view)
        {
            ActiveParent = "/";
            CurrentItem = new GDItem { Id = "0" };
            await LoadResources(CurrentItem);
        }
        #endregion

        #region Services
        
        /// <summary>
        /// Clears both lists before the service call, so the old folder disappears while loading.
        /// The service runs on a worker thread, and its items are reordered with folders first and
        /// then the rest, each group in its original order. Items with a null MimeType are dropped:
        /// [file A, folder B, untyped C] becomes [B, A].
        /// </summary>
        public async Task LoadResources(GDItem item)
        {
            try
            {
                IsBusy = true;
                IsSearchEnabled = false;

                Resources = null;
                rawResources = null;
                Resources = new BindableCollection<GDItem>();
                rawResources = new List<GDItem>();

                var resources = await Task.Run(() => 
                    GoogleDriveService.GetFolderItems(item, SelectedView == CloudView.SharedDrive));
                rawResources.AddRange(resources.Items.Where(i => i.MimeType != null && i.MimeType.Contains("folder")));
                rawResources.AddRange(resources.Items.Where(i => i.MimeType != null && !i.MimeType.Contains("folder")));
                Resources.AddRange(rawResources);
            }
            catch (Exception e)
            {
                NoItemsText = e.Message;
                MigrationConfig.Logger.LogException(e);
            }
            finally
            {
                // This runs on success and failure alike, so IsBusy is cleared and NoItemsText
                // ends as the default text either way; a failed call leaves Resources empty and
                // HasItems false.
                HasItems = Resources != null && Resources.Count > 0;
                NoItemsText = "No items found";
                IsBusy = false;
            }
        }
        
        /// <summary>
        /// Only folders are entered. A MIME type containing "folder" marks the item as a Folder;
        /// anything else, including a null type, makes it a File and returns without loading.
        /// </summary>
        public async Task OnItemDoubleClicked(GDItem item)
        {
            try
            {
                if (item == null)
                {
                    return;
                }
                
                item.Type = item.MimeType != null && item.MimeType.Contains("folder") ? 
                    ItemType.Folder : ItemType.File;
                
                if (item.Type != ItemType.Folder)
                {
                    return;
                }

                IsBusy = true;
                // The path grows by the title: at the root path "/" the title is appended
                // directly, giving "/Docs", and deeper levels add a separator, giving
                // "/Docs/Reports".
                ActiveParent = IsRootPath(ActiveParent)
                    ? ActiveParent + item.Title
                    : ActiveParent + "/" + item.Title;
                // Links the clicked folder's first parent to the chain of the folder being left,
                // so RollUp can climb past it later. The clicked item needs at least one parent
                // here; otherwise the exception is caught and logged.
                if (CurrentItem?.Parents != null)
                    item.Parents[0].Parents = CurrentItem.Parents;
                CurrentItem = item;
                CurrentItem.Url = null;

                await LoadResources(item);
            }
            catch (Exception ex)
            {
                // LoadResources was never reached, so its finally block cannot clear the busy
                // flag; this line does.
                IsBusy = false;
                MigrationConfig.Logger.LogException(ex);
            }
        }
        
        /// <summary>
        /// At the root it only clears CurrentItem, which RefreshCollection later turns back into
        /// the root item.
        /// </summary>
        public async Task RollUp()
        {
            try
            {
                if (!IsRootPath(ActiveParent))
                {
                    IsBusy = true;
                    var url = CurrentItem.ParentUrl;

                    // Items reached through a sharing user, or with no known parent, jump straight
                    // back to the root instead of going up one level.
                    if (CurrentItem.SharingUser == null && CurrentItem.Parents.Count > 0)
                    {
                        CurrentItem = CurrentItem.Parents[0];
                        // When the parent is not the root, the last path segment is cut:
                        // "/Docs/Reports" becomes "/Docs".
                        if (CurrentItem.IsRoot)
                        {
                            ActiveParent = "/";
                            CurrentItem = new GDItem() { Id = "0" };
                        }
                        else
                            ActiveParent = ActiveParent.Substring(0, ActiveParent.LastIndexOf("/", StringComparison.Ordinal));
                    }
                    else
                    {
                        ActiveParent = "/";
                        CurrentItem = new GDItem() { Id = "0" };
                    }
                    
                    await LoadResources(CurrentItem);
                }
                else
                    CurrentItem = null;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                MigrationConfig.Logger.LogException(ex);
            }
        }
        
        /// <summary>
        /// Reloads the folder in view; if RollUp at the root has cleared CurrentItem, it lists the
        /// root again.
        /// </summary>
        public async Task RefreshCollection()
        {
            if (CurrentItem == null)
                CurrentItem = new GDItem() { Id = "0" };
            await LoadResources(CurrentItem);
        }

        /// <summary>
        /// The view calls this with the grid's selected rows, and the cast throws if any row is not
        /// a GDItem. Because the list is changed in place, assigning SelectedResource and then
        /// SelectedResourcesCount is what makes the view re-read both visibilities against the new
        /// count. For example, three rows give a null SelectedResource, a count of 3, multi-select
        /// Visible and details Hidden.
        /// </summary>
        public void OnItemSelected(IList selectedItems)
        {
            SelectedResources.Clear();
            SelectedResources.AddRange(selectedItems.Cast<GDItem>());
            SelectedResource = SelectedResources.Count == 1 
                ? _selectedResources.FirstOrDefault() : null;
            SelectedResourcesCount = SelectedResources.Count;
        }
        #endregion
    }
}
