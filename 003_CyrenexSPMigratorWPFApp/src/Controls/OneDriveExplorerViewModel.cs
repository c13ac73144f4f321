using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Cloud.OneDrive;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Explorer of a signed-in OneDrive account: one folder at a time, of the account's own drive
    /// (view All) or of the items shared with it (view Shared). rawResources keeps the unfiltered
    /// load so a search can be closed without reloading; Resources is what the grid shows.
    /// </summary>
    public class OneDriveExplorerViewModel : ExplorerViewBase
    {
        private BindableCollection<OneDriveItem> _resources;
        private List<OneDriveItem> _selectedResources;
        private OneDriveItem _selectedResource;
        private int _selectedResourcesCount;

        private IOneDriveService OneDriveService { get; set; }

        public BindableCollection<OneDriveItem> Resources
        {
            get => _resources;
            set
            {
                _resources = value;
                NotifyOfPropertyChange(() => Resources);
            }
        }

        /// <summary>The items chosen to import; never null, the visibility getters read its Count.</summary>
        public List<OneDriveItem> SelectedResources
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

        public OneDriveItem SelectedResource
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

        /// <summary>The count of selected items is shown for two or more.</summary>
        public Visibility SelectedItemsVisibility => SelectedResources?.Count > 1 ? Visibility.Visible : Visibility.Hidden;

        /// <summary>The details pane is shown for exactly one selected item.</summary>
        public Visibility DetailsVisibility => SelectedResources?.Count == 1 ? Visibility.Visible : Visibility.Hidden;

        /// <summary>The folder shown; null at the top of the view.</summary>
        private OneDriveItem CurrentItem { get; set; }

        private List<OneDriveItem> rawResources { get; set; }

        public OneDriveExplorerViewModel(IOneDriveService oneDriveService, IEventAggregator eventAggregator, IMetroDialogManager dialogManager,
            Guid parentId, MigrationConfigPackage configPackage) : base(eventAggregator, ExplorerPosition.Source, parentId, configPackage)
        {
            OneDriveService = oneDriveService;
            OneDriveService.MigrationConfig = MigrationConfig;
            DialogManager = dialogManager;
            NoItemsText = "No items found";
            Resources = new BindableCollection<OneDriveItem>();
            rawResources = new List<OneDriveItem>();
            SelectedResources = new List<OneDriveItem>();

            SelectedView = CloudView.All;
            // Starts loading the top without awaiting it, so the constructor returns before the
            // items arrive.
            OnViewChanged(SelectedView);
        }

        /// <summary>Whether an item opens as a folder (its own, or a shared folder of another drive).</summary>
        public static bool IsFolder(OneDriveItem item)
        {
            return item != null && (item.FolderType != null || (item.FileType == null && item.RemoteItem != null && item.RemoteItem.FileType == null));
        }

        /// <summary>Goes back to the top of the chosen view: the drive's root (All) or the items shared with the account (Shared).</summary>
        public async void OnViewChanged(CloudView view)
        {
            SelectedView = view;
            ActiveParent = "/";
            CurrentItem = null;
            await LoadResources(CurrentItem);
        }

        public async Task LoadResources(OneDriveItem folder)
        {
            try
            {
                IsBusy = true;
                HasErrors = IsSearchEnabled = false;
                NoItemsText = "No items found";
                Resources = null;
                rawResources = new List<OneDriveItem>();

                var page = await OneDriveService.GetFolderItemsAsync(folder, SelectedView == CloudView.Shared);
                // Folders first, then files, each by name.
                rawResources.AddRange(page.Items.Where(IsFolder).OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase));
                rawResources.AddRange(page.Items.Where(i => !IsFolder(i)).OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase));
                Resources = new BindableCollection<OneDriveItem>(rawResources);
            }
            catch (Exception ex)
            {
                NoItemsText = ex.Message;
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                HasItems = Resources != null && Resources.Count > 0;
                IsBusy = false;
            }
        }

        public async Task OnItemDoubleClicked(OneDriveItem item)
        {
            try
            {
                if (!IsFolder(item))
                    return;
                IsBusy = true;
                // "/" plus "Docs" gives "/Docs", then "Sub" gives "/Docs/Sub".
                ActiveParent = IsRootPath(ActiveParent) ? "/" + item.Name : ActiveParent + "/" + item.Name;
                // The service set the folder's ParentItem to the folder it was listed in, so RollUp
                // walks back through it.
                CurrentItem = item;
                await LoadResources(item);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                MigrationConfig.Logger.LogException(ex);
            }
        }

        public async Task RollUp()
        {
            try
            {
                if (IsRootPath(ActiveParent))
                    return;
                IsBusy = true;
                CurrentItem = CurrentItem?.ParentItem;
                ActiveParent = CurrentItem == null ? "/" : ActiveParent.Substring(0, ActiveParent.LastIndexOf("/", StringComparison.Ordinal));
                if (string.IsNullOrEmpty(ActiveParent))
                    ActiveParent = "/";
                await LoadResources(CurrentItem);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                MigrationConfig.Logger.LogException(ex);
            }
        }

        public async Task RefreshCollection()
        {
            await LoadResources(CurrentItem);
        }

        public void OnItemSelected(IList selectedItems)
        {
            SelectedResources.Clear();
            SelectedResources.AddRange(selectedItems.Cast<OneDriveItem>());
            SelectedResource = SelectedResources.Count == 1 ? SelectedResources[0] : null;
            SelectedResourcesCount = SelectedResources.Count;
        }

        public void CloseSearch()
        {
            IsSearchEnabled = false;
            SearchText = string.Empty;
            Resources = new BindableCollection<OneDriveItem>(rawResources ?? new List<OneDriveItem>());
            HasItems = Resources.Count > 0;
        }

        /// <summary>On Return, keeps the items whose name, author, editor or dates hold the text (any case).</summary>
        public async void SearchData(KeyEventArgs e)
        {
            try
            {
                if (e.Key != Key.Return || string.IsNullOrWhiteSpace(SearchText))
                    return;
                IsBusy = true;
                IsSearchEnabled = true;
                string text = SearchText.Trim();
                Resources = await Task.Run(() => new BindableCollection<OneDriveItem>(rawResources.Where(x =>
                    Contains(x.Name, text) || Contains(x.CreatedBy?.User?.DisplayName, text) || Contains(x.LastModifiedBy?.User?.DisplayName, text) ||
                    Contains(x.CreatedDateTime, text) || Contains(x.LastModifiedDateTime, text))));
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                HasItems = Resources != null && Resources.Count > 0;
                IsBusy = false;
            }
        }

        private static bool Contains(string value, string text) => value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
