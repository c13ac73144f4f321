using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Shows the items of one list (CurrentList) through its default view, a folder at a time:
    /// a folder opens on a double click, RollUp goes up a folder and, from the root folder, hands
    /// the side back to the resource explorer. The selected rows are what the screens copy,
    /// export or edit (they read each row's ID column).
    /// </summary>
    public class ListItemExplorerViewModel : ExplorerViewBase, IDropTarget
    {
        private DataTable bindedItems;
        private List<DataRow> selectedResources = new List<DataRow>();
        private int selectedItemsCount;
        private string siteUrl;
        private string currentFolderUrl;
        private Resource currentList;
        private SKListViewDetail viewDetail;

        public ListItemExplorerViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, ISPDataProvider spContentManager,
            Resource list, ExplorerPosition position, Guid parentViewModelId, string viewId = null, string folderUrl = null)
            : base(migrationBaseFactory, eventAggregator, position, parentViewModelId)
        {
            SPContentManager = spContentManager;
            CurrentList = list;
            SiteUrl = spContentManager.SiteUrl;
            RequestedViewId = viewId;
            CurrentFolderUrl = folderUrl;
            // Not awaited: it catches its own errors, and the screen watches IsBusy.
            _ = RefreshCollection();
        }

        private ISPDataProvider SPContentManager { get; }

        /// <summary>The view the screen asked for; the list's default view is used when it is not the list's.</summary>
        private string RequestedViewId { get; }

        /// <summary>The list shown.</summary>
        public Resource CurrentList
        {
            get => currentList;
            set
            {
                currentList = value;
                NotifyOfPropertyChange(() => CurrentList);
            }
        }

        /// <summary>The web the list is in.</summary>
        public string SiteUrl
        {
            get => siteUrl;
            set
            {
                siteUrl = value;
                NotifyOfPropertyChange(() => SiteUrl);
            }
        }

        /// <summary>The folder shown; null for the list's root folder.</summary>
        public string CurrentFolderUrl
        {
            get => currentFolderUrl;
            set
            {
                currentFolderUrl = value;
                NotifyOfPropertyChange(() => CurrentFolderUrl);
            }
        }

        /// <summary>Where the import screens copy to: the folder shown, as an absolute URL, else the web (the list's root folder).</summary>
        public string FolderUrl => string.IsNullOrEmpty(CurrentFolderUrl) || !Uri.TryCreate(SiteUrl, UriKind.Absolute, out var web)
            ? SiteUrl : web.GetLeftPart(UriPartial.Authority) + CurrentFolderUrl;

        /// <summary>The view whose columns are shown.</summary>
        public SKListViewDetail ViewDetail
        {
            get => viewDetail;
            set
            {
                viewDetail = value;
                NotifyOfPropertyChange(() => ViewDetail);
            }
        }

        /// <summary>The rows the grid shows (the search filters RawItems into it).</summary>
        public DataTable BindedItems
        {
            get => bindedItems;
            set
            {
                bindedItems = value;
                NotifyOfPropertyChange(() => BindedItems);
            }
        }

        /// <summary>Every row of the folder, as the last load read it.</summary>
        public DataTable RawItems { get; set; }

        public List<DataRow> SelectedResources
        {
            get => selectedResources;
            set
            {
                selectedResources = value;
                NotifyOfPropertyChange(() => SelectedResources);
            }
        }

        public int SelectedItemsCount
        {
            get => selectedItemsCount;
            set
            {
                selectedItemsCount = value;
                NotifyOfPropertyChange(() => SelectedItemsCount);
            }
        }

        /// <summary>
        /// Reads the view and the folder's rows again. A failure is logged and shown in place of the
        /// rows (HasErrors, NoItemsText); it never reaches the caller.
        /// </summary>
        public async Task RefreshCollection()
        {
            IsBusy = true;
            HasErrors = false;
            try
            {
                SPContentManager.Connection = await GetConnectionCookies(SPContentManager.Connection);
                if (HasErrors)
                {
                    NoItemsText = "Unable to connect to the site";
                    return;
                }
                await UpdateCurrentList();
                var rows = await Task.Run(() => SPContentManager.GetListItems(CurrentList, CurrentFolderUrl, ViewDetail));
                RawItems = rows;
                BindedItems = rows;
                NoItemsText = "No items found";
            }
            catch (Exception e)
            {
                HasErrors = true;
                RawItems = BindedItems = null;
                NoItemsText = e.Message;
                MigrationConfig?.Logger?.LogException(e, "");
            }
            finally
            {
                SelectedResources = new List<DataRow>();
                SelectedItemsCount = 0;
                HasItems = BindedItems != null && BindedItems.Rows.Count > 0;
                IsBusy = false;
            }
        }

        /// <summary>Reads the list's view again (its columns may have changed, e.g. after a bulk edit added one).</summary>
        public async Task UpdateCurrentList()
        {
            var view = await Task.Run(() => SPContentManager.GetListView(CurrentList));
            if (!string.IsNullOrEmpty(RequestedViewId) && !string.Equals(RequestedViewId, view.ViewId, StringComparison.OrdinalIgnoreCase))
                MigrationConfig?.Logger?.LogInfoMessage($"View {RequestedViewId} is not a view of list '{CurrentList?.Name}'; its default view is shown.");
            ViewDetail = view;
        }

        /// <summary>Copies the grid's selection (rows, or row views of the grid).</summary>
        public void OnItemSelected(IList selected)
        {
            SelectedResources = selected.Cast<object>().Select(o => o is DataRowView view ? view.Row : o as DataRow).Where(r => r != null).ToList();
            SelectedItemsCount = SelectedResources.Count;
        }

        /// <summary>Opens a folder row: the explorer shows the folder's rows.</summary>
        public async Task OpenFolder(DataRowView row)
        {
            if (row == null || !row.Row.Table.Columns.Contains("FSObjType") || Convert.ToString(row["FSObjType"]) != "1")
                return;
            CurrentFolderUrl = Convert.ToString(row["FileRef"]);
            await RefreshCollection();
        }

        /// <summary>Goes up a folder; from the root folder the side goes back to the resource explorer.</summary>
        public async Task RollUp()
        {
            if (!string.IsNullOrEmpty(CurrentFolderUrl))
            {
                int cut = CurrentFolderUrl.TrimEnd('/').LastIndexOf('/');
                string parent = cut > 0 ? CurrentFolderUrl.Substring(0, cut) : null;
                // The list's root folder is shown as no folder at all.
                string root = RawItems?.ExtendedProperties["RootFolderUrl"] as string;
                CurrentFolderUrl = parent == null || string.Equals(parent, root, StringComparison.OrdinalIgnoreCase) ? null : parent;
                await RefreshCollection();
                return;
            }
            EventAggregator.PublishOnUIThread(new SwitchToResourceExplorerMessage { ViewModelId = ParentViewModelId, ExplorerPosition = Position });
        }

        /// <summary>A drop from the other side onto the rows: the screen starts its copy into this list (DraggedMessage with SPListItem).</summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data != null)
                dropInfo.Effects = IsDragSource == false ? System.Windows.DragDropEffects.All : System.Windows.DragDropEffects.None;
        }

        public void Drop(IDropInfo dropInfo)
        {
            if (IsDragSource == false)
                EventAggregator.PublishOnUIThread(new DraggedMessage { ViewModelId = ParentViewModelId, SharePointSiteObject = SharePointSiteObject.SPListItem });
        }
    }
}
