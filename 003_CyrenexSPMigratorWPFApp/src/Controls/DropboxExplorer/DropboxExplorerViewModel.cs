/*
 * View model for a Dropbox source explorer: it lists the contents of one Dropbox folder at a time
 * through IDropboxService and lets the user move into folders, back up to parents, refresh, search
 * and select items. rawResources holds the unfiltered listing of the current folder, Resources is
 * the bound list that search and view changes replace, and rootLvlResources keeps the root listing
 * so switching views needs no new service call. Navigation methods update ActiveParent and
 * CurrentItem together, then call LoadResources, which fetches the items, filters them and
 * repopulates both lists.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Cloud.DropBox;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Controls.DropboxExplorer
{
    /// <summary>
    /// Builds on ExplorerViewBase, which supplies shared explorer state such as ActiveParent,
    /// IsBusy, HasItems, SearchText and MigrationConfig; this view model is always created as a
    /// source-side explorer.
    /// </summary>
    public class DropboxExplorerViewModel : ExplorerViewBase
    {
        #region Propeties

        private Caliburn.Micro.BindableCollection<FileSystemObject> _resources;
        private List<FileSystemObject> _selectedResources;
        private FileSystemObject _selectedResource;
        private int _selectedResourcesCount;
        private System.Windows.Visibility _selectedItemsVisibility;

        private IDropboxService DropboxService { get; set; }

        public BindableCollection<FileSystemObject> Resources
        {
            set
            {
                _resources = value;
                NotifyOfPropertyChange(() => Resources);
            }
            get { return _resources; }
        }

        public List<FileSystemObject> SelectedResources
        {
            set
            {
                _selectedResources = value;
                NotifyOfPropertyChange(() => SelectedResources);
                // SelectedResource, SelectedResourcesCount and SelectedItemsVisibility all depend
                // on this list, so bindings to them are refreshed as well.
                NotifyOfPropertyChange(() => SelectedResource);
                NotifyOfPropertyChange(() => SelectedResourcesCount);
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
            get { return _selectedResources; }
        }

        public FileSystemObject SelectedResource
        {
            set
            {
                _selectedResource = value;
                NotifyOfPropertyChange(() => SelectedResource);
            }
            get { return _selectedResource; }
        }

        public int SelectedResourcesCount
        {
            set
            {
                _selectedResourcesCount = value;
                NotifyOfPropertyChange(() => SelectedResourcesCount);
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
            get { return _selectedResourcesCount; }
        }

        private FileSystemObject CurrentItem { get; set; }

        public Visibility SelectedItemsVisibility
        {
            set
            {
                _selectedItemsVisibility = value;
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
            get
            {
                // The value is recomputed from the selection on every read, so anything passed to
                // the setter is replaced on the next get; two or more selected items give Visible,
                // and zero or one give Hidden.
                this._selectedItemsVisibility = this.SelectedResources.Count > 1 ? Visibility.Visible : Visibility.Hidden;
                return this._selectedItemsVisibility;
            }
        }

        private List<FileSystemObject> rawResources { get; set; }
        private List<FileSystemObject> rootLvlResources { get; set; }

        #endregion Propeties

        #region Constructor

        public DropboxExplorerViewModel(IDropboxService dropboxService, IEventAggregator eventAggregator, IMetroDialogManager dialogManager, Guid parentId, MigrationConfigPackage configPackage) : base(eventAggregator, ExplorerPosition.Source, parentId, configPackage)
        {
            DropboxService = dropboxService;
            // Passes the base class's migration settings on to the service before any folder is
            // requested.
            DropboxService.MigrationConfig = MigrationConfig;
            DialogManager = dialogManager;

            // Both fields start out pointing at one empty list, which keeps selection handling and
            // view switching working before the first listing arrives.
            rootLvlResources = SelectedResources = new List<FileSystemObject>();
            ActiveParent = "/";
            CurrentItem = new FileSystemObject()
            {
                Path = ActiveParent
            };

            SelectedView = CloudView.AllFiles;
            // LoadResources returns void, so the constructor returns before the root listing
            // arrives and the bound collections fill in later.
            LoadResources(CurrentItem);
        }

        #endregion Constructor

        #region OnLoad Methods

        /// <summary>
        /// Always returns to the root and rebuilds the list from the cached root listing; any view
        /// other than AllFiles keeps only items that carry SharingInfo.
        /// </summary>
        public void OnViewChanged(CloudView view)
        {
            IsSearchEnabled = false;
            ActiveParent = "/";
            CurrentItem = new FileSystemObject() { Path = ActiveParent };
            if (view == CloudView.AllFiles)
            {
                Resources = new BindableCollection<FileSystemObject>(rootLvlResources);
            }
            else
            {
                Resources = new BindableCollection<FileSystemObject>(rootLvlResources.Where(i => i.SharingInfo != null));
            }
            // Search and CloseSearch work from rawResources, so it is copied from the list this
            // view shows.
            rawResources = new List<FileSystemObject>(Resources);
            HasItems = Resources != null && Resources.Count > 0;
        }

        private async void LoadResources(FileSystemObject item)
        {
            try
            {
                IsBusy = true;
                IsSearchEnabled = false;
                item.Path = FixPath(item.Path);
                // Setting the list to null before assigning a new one makes bindings drop the
                // previous folder's items completely.
                Resources = null;
                rawResources = null;
                Resources = new BindableCollection<FileSystemObject>();
                rawResources = new List<FileSystemObject>();

                List<FileSystemObject> resources = await DropboxService.GetFolderContents(item, false);
                // Only folders and files are kept, ordered by their ItemType value so each type is
                // grouped together.
                rawResources.AddRange(resources.Where(i => i.ItemType == SKFileSystemObjectType.Folder || i.ItemType == SKFileSystemObjectType.File).OrderBy(i => i.ItemType));
                Resources.AddRange(rawResources);

                // FixPath turns the root "/" into "", so the empty check is what recognises a root
                // listing.
                if (item.Path == "/" || string.IsNullOrEmpty(item.Path))
                {
                    rootLvlResources = rawResources;
                    // Reapplies the current view's filter to the new root listing and replaces the
                    // Resources filled just above.
                    OnViewChanged(SelectedView);
                }
            }
            catch (Exception e)
            {
                NoItemsText = e.Message;
                MigrationConfig.Logger.LogException(e, "");
            }
            finally
            {
                HasItems = Resources != null && Resources.Count > 0;
                NoItemsText = "No items found";
                IsBusy = false;
            }
        }

        #endregion OnLoad Methods

        #region Search Methods

        /// <summary>
        /// Restores the unfiltered listing of the current folder after a one-second delay, with
        /// IsBusy shown while it waits.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            await Task.Delay(1000);
            Resources = null;
            Resources = new BindableCollection<FileSystemObject>(rawResources);
            HasItems = rawResources?.Count > 0 ? true : false;
            IsBusy = false;
        }

        /// <summary>
        /// Runs only when Return is pressed with non-blank text. SearchText is lowercased in place,
        /// and an item matches when its lowercased name contains the text or the string form of
        /// ClientModified does; for example, "report" matches "Q1 Report.xlsx".
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            try
            {
                if (Key.Return == e.Key)
                {
                    if (!string.IsNullOrWhiteSpace(SearchText))
                    {
                        IsBusy = true;
                        SearchText = SearchText.ToLower();
                        Resources = null;
                        Resources = await Task.Run(() => new BindableCollection<FileSystemObject>(rawResources.Where(x => x.Name.ToLower().Contains(SearchText) || (x.ClientModified.HasValue && x.ClientModified.ToString().Contains(SearchText)))));
                    }
                }
            }
            catch (Exception ex)
            {
                HasItems = false;
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                HasItems = Resources != null && Resources.Count > 0;
                IsBusy = false;
            }
        }

        #endregion Search Methods

        #region Click Methods

        public async Task OnItemDoubleClicked(FileSystemObject item)
        {
            // Files are ignored, so only folders and other container items are opened.
            if (item?.Path != null && item.ItemType != SKFileSystemObjectType.File)
            {
                IsBusy = true;
                ActiveParent = FixPath(item.Path);
                CurrentItem = item;
                item.Url = "";
                // LoadResources returns void, so the awaited task finishes once loading has
                // started; IsBusy is cleared by LoadResources when loading ends.
                await Task.Run(() => LoadResources(item));
            }
        }

        public async Task RollUp()
        {
            if (!IsRootPath(ActiveParent))
            {
                IsBusy = true;
                // Drops the last path segment; for example, "/Docs/2020" becomes "/Docs", and
                // "/Docs" becomes "", which the next lines turn into "/".
                string currentPath = ActiveParent.Substring(0, ActiveParent.LastIndexOf('/'));
                ActiveParent = FixPath(currentPath);
                // Loading uses CurrentItem.Parent rather than the trimmed string, so the parent
                // object decides which folder is fetched.
                CurrentItem = CurrentItem.Parent;
                ActiveParent = ActiveParent == "" ? "/" : ActiveParent;
                await Task.Run(() => LoadResources(CurrentItem));
            }
        }

        public async Task RefreshCollection()
        {
            if (ActiveParent != null)
            {
                var path = FixPath(ActiveParent);
                // FixPath returns "" for the root, so it is turned back into "/" for ActiveParent.
                ActiveParent = path == "" ? "/" : path;
                CurrentItem.Url = "";
                await Task.Run(() => LoadResources(CurrentItem));
            }
        }

        #endregion Click Methods

        public void OnItemSelected(IList selectedItems)
        {
            // The existing list is refilled in place, so its setter does not run; the
            // SelectedResource and SelectedResourcesCount setters below raise the change
            // notifications, and the count setter also updates SelectedItemsVisibility.
            SelectedResources.Clear();
            SelectedResources.AddRange(selectedItems.Cast<FileSystemObject>());

            // A single selection is exposed directly, and any other count clears it.
            SelectedResource = SelectedResources.Count == 1 ? _selectedResources.FirstOrDefault() : null;
            SelectedResourcesCount = SelectedResources.Count;
        }

        #region Fix Functions

        /// <summary>
        /// Normalises paths to the form the service is given: null becomes "", "Docs" becomes
        /// "/Docs", and "/" becomes "", so the root is always "". A trailing slash is left as it
        /// is.
        /// </summary>
        private string FixPath(string path)
        {
            if (path == null) path = "";
            if (path.Length > 0 && !path.StartsWith("/")) path = "/" + path;
            if (path == "/") path = "";
            return path;
        }

        #endregion Fix Functions
    }
}
