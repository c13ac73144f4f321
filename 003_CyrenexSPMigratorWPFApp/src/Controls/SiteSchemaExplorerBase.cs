using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    /// <summary>
    /// Base of the explorers that list one kind of a web's schema objects (site columns, content
    /// types) for a connection: it loads them with the web's id, keeps the selection, searches by
    /// name, shows an item's properties and passes a drop on as a DraggedMessage.
    /// </summary>
    public abstract class SiteSchemaExplorerBase<T> : ExplorerViewBase, IDropTarget where T : class
    {
        private BindableCollection<T> items;
        private BindableCollection<T> selectedItems = new BindableCollection<T>();
        private T selectedItem;
        private int selectedItemsCount;
        private string siteUrl;

        protected SiteSchemaExplorerBase(IMigrationBaseFactory migrationBaseFactory, ISPDataProvider spContentManager, IMetroDialogManager dialogManager,
            IEventAggregator eventAggregator, Guid parentViewModelId, ExplorerPosition position)
            : base(migrationBaseFactory, eventAggregator, position, parentViewModelId)
        {
            SPContentManager = spContentManager;
            DialogManager = dialogManager;
            SiteUrl = spContentManager.Connection?.SiteUrl ?? spContentManager.SiteUrl;
            EventAggregator?.Subscribe(this);
        }

        protected ISPDataProvider SPContentManager { get; }

        /// <summary>The kind of object the explorer lists, as drops and property dialogs name it.</summary>
        public abstract SharePointSiteObject ObjectType { get; }

        /// <summary>Reads the explorer's objects from the site.</summary>
        protected abstract List<T> ReadItems();

        /// <summary>The name the search matches.</summary>
        protected abstract string NameOf(T item);

        /// <summary>The site's settings page for the explorer's objects, relative to the web's _layouts.</summary>
        protected abstract string SettingsPage { get; }

        /// <summary>Everything the last load read; the search filters it.</summary>
        public List<T> RawItems { get; private set; } = new List<T>();

        public BindableCollection<T> Items
        {
            get => items;
            set
            {
                items = value;
                NotifyOfPropertyChange(() => Items);
            }
        }

        public BindableCollection<T> SelectedItems
        {
            get => selectedItems;
            set
            {
                selectedItems = value;
                NotifyOfPropertyChange(() => SelectedItems);
            }
        }

        public T SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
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

        public string SiteUrl
        {
            get => siteUrl;
            set
            {
                siteUrl = value;
                NotifyOfPropertyChange(() => SiteUrl);
            }
        }

        /// <summary>
        /// Loads the objects and the web's id. A failure is logged and shown in place of the list
        /// (HasErrors, NoItemsText); it never reaches the caller.
        /// </summary>
        protected async Task LoadItems()
        {
            IsBusy = true;
            HasErrors = false;
            IsSearchEnabled = false;
            try
            {
                SPContentManager.Connection = await GetConnectionCookies(SPContentManager.Connection);
                if (!HasErrors)
                {
                    var loaded = await Task.Run(() => new { Web = SPContentManager.GetWeb(), Items = ReadItems() });
                    WebId = loaded.Web?.Id;
                    RawItems = loaded.Items ?? new List<T>();
                    Items = new BindableCollection<T>(RawItems);
                    NoItemsText = "No items found";
                }
                else
                {
                    NoItemsText = "Unable to connect to the site";
                }
            }
            catch (Exception e)
            {
                HasErrors = true;
                RawItems = new List<T>();
                Items = new BindableCollection<T>();
                NoItemsText = e.Message;
                MigrationConfig?.Logger?.LogException(e, "");
            }
            finally
            {
                SelectedItems.Clear();
                SelectedItem = null;
                SelectedItemsCount = 0;
                HasItems = Items != null && Items.Count > 0;
                IsBusy = false;
            }
        }

        /// <summary>Closes any search and reloads the objects from the site.</summary>
        public async Task RefreshCollection()
        {
            SearchText = null;
            await LoadItems();
        }

        /// <summary>Copies the grid's selection; SelectedItem is set only for a single selection.</summary>
        public void OnItemSelected(IList selected)
        {
            SelectedItems.Clear();
            SelectedItems.AddRange(selected.OfType<T>());
            SelectedItem = SelectedItems.Count == 1 ? SelectedItems[0] : null;
            SelectedItemsCount = SelectedItems.Count;
        }

        public override void Search()
        {
            if (HasItems)
                IsSearchEnabled = true;
            SearchText = null;
        }

        /// <summary>On Return, shows the objects whose name holds the search text, ignoring case.</summary>
        public void SearchData(KeyEventArgs e)
        {
            if (e.Key != Key.Return || string.IsNullOrWhiteSpace(SearchText))
                return;
            var text = SearchText.Trim();
            Items = new BindableCollection<T>(RawItems.Where(i => (NameOf(i) ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0));
            HasItems = Items.Count > 0;
        }

        /// <summary>Drops the search and shows every object again.</summary>
        public void CloseSearch()
        {
            IsSearchEnabled = false;
            SearchText = null;
            Items = new BindableCollection<T>(RawItems);
            HasItems = Items.Count > 0;
        }

        /// <summary>Asks the screen to show the selected object's properties.</summary>
        public virtual async void ViewItemDetailsDialog()
        {
            if (SelectedItem == null || HasErrors)
                return;
            try
            {
                EventAggregator.PublishOnUIThread(new ShowSiteItemPropertiesMessage { Item = SelectedItem, ObjectType = ObjectType, ViewModelId = MigrationConfig?.Id ?? ParentViewModelId });
            }
            catch (Exception ex)
            {
                MigrationConfig?.Logger?.LogException(ex, "");
                await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, ex, ""), this);
            }
        }

        /// <summary>Opens the site's settings page for the explorer's objects in the default browser.</summary>
        public void OpenUrl(string url)
        {
            try
            {
                if (!string.IsNullOrEmpty(url))
                    System.Diagnostics.Process.Start(url.TrimEnd('/') + "/_layouts/15/" + SettingsPage);
            }
            catch (Exception e)
            {
                MigrationConfig?.Logger?.LogException(e, "");
            }
        }

        #region IDropTarget implementation

        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data != null)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                // An explorer never takes a drop of its own drag.
                dropInfo.Effects = IsDragSource ? System.Windows.DragDropEffects.None : System.Windows.DragDropEffects.All;
            }
        }

        /// <summary>The screen that owns the explorer carries out the copy the drop asks for.</summary>
        public void Drop(IDropInfo dropInfo)
        {
            if (!IsDragSource)
                EventAggregator.PublishOnUIThread(new DraggedMessage { ViewModelId = MigrationConfig?.Id ?? ParentViewModelId, SharePointSiteObject = ObjectType });
        }

        #endregion
    }
}
