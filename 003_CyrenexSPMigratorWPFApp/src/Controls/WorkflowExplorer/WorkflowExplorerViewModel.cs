/*
 * Shows the workflows of one SharePoint site in an explorer pane and lets the user filter,
 * inspect, delete and drag them. The constructor starts loading at once: PoppulateWorkflows
 * fetches connection cookies, then the workflow list on a worker thread, and stores the result
 * both as the bound WorkFlows and as RawWorkflows, the unfiltered source. Search, SearchData and
 * CloseSearch swap WorkFlows between filtered copies and RawWorkflows. Selection changes from the
 * view flow through OnItemSelected into SelectedItems, SelectedItem and SelectedItemsCount, which
 * drive the visibility properties. Deleting and refreshing both end by reloading the list from the
 * server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Controls.WorkflowExplorer
{

    /// <summary>
    /// Implements IDropTarget so the drag-and-drop library calls DragOver and Drop when items are
    /// dragged onto this pane.
    /// </summary>
    public class WorkflowExplorerViewModel : ExplorerViewBase, IDropTarget
    {
        #region Properties

        private ISPDataProvider SPContentManager { get; set; }

        private SharePointSiteObject ObjectType { get; set; }

        string siteUrl;
        public string SiteUrl { get => siteUrl; set => siteUrl = value; }

        /// <summary>
        /// Runs the base lookup first so the connection's web is known before ReadWebId reads it
        /// from SPContentManager.
        /// </summary>
        protected override async Task GetCurrentWeb(Cyrenex.SPMigrator.Helper.Common.Connection connection)
        {
            await base.GetCurrentWeb(connection);
            ReadWebId(SPContentManager);
        }

        SKWorkFlow _selectedItem;

        /// <summary>
        /// Gets or sets the selected workflow.
        /// </summary>
        /// <value>
        /// The selected workflow.
        /// </value>
        public SKWorkFlow SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
            }
        }

        BindableCollection<SKWorkFlow> _selectedItems;
        public BindableCollection<SKWorkFlow> SelectedItems
        {
            get => _selectedItems;
            set
            {
                _selectedItems = value;
                NotifyOfPropertyChange(() => SelectedItems);
            }
        }

        int _selectedItemsCount;
        public int SelectedItemsCount
        {
            get => _selectedItemsCount;
            set
            {
                _selectedItemsCount = value;
                NotifyOfPropertyChange(() => SelectedItemsCount);
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
                NotifyOfPropertyChange(() => SelectedItemPropertiesVisibility);
            }
        }

        private BindableCollection<SKWorkFlow> _workFlows;

        public BindableCollection<SKWorkFlow> WorkFlows
        {
            get => _workFlows;
            set
            {
                _workFlows = value;
                NotifyOfPropertyChange(() => WorkFlows);
            }
        }

        /// <summary>
        /// Holds the full list from the last load; every search filters from it, so a new search
        /// never narrows an earlier result.
        /// </summary>
        BindableCollection<SKWorkFlow> RawWorkflows { get; set; }

        Visibility selectedItemsVisibility;
        public Visibility SelectedItemsVisibility
        {
            // Computed on each read from the current selection, so the stored value is overwritten
            // and a value set through the setter is not kept.
            get =>
                    selectedItemsVisibility = SelectedItems.Count() > 1 ? Visibility.Visible : Visibility.Hidden;

            set
            {
                selectedItemsVisibility = value;
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }

        Visibility selectedItemPropertiesVisibility;
        public Visibility SelectedItemPropertiesVisibility
        {
            // Shows the properties area only for exactly one selected workflow; zero or several
            // collapse it.
            get =>
                    selectedItemPropertiesVisibility = SelectedItemsCount == 1 ? Visibility.Visible : Visibility.Collapsed;

            set
            {
                selectedItemPropertiesVisibility = value;
                NotifyOfPropertyChange(() => SelectedItemPropertiesVisibility);
            }
        }

        SharePointVersion currentSharePintVersion;
        public SharePointVersion CurrentSharePointVersion
        {
            get => currentSharePintVersion;
            set
            {
                currentSharePintVersion = value;
                NotifyOfPropertyChange(() => CurrentSharePointVersion);
            }
        }

        bool showExceptionMsg;
        public bool ShowExceptionMsg
        {
            get => showExceptionMsg;
            set
            {
                showExceptionMsg = value;
                NotifyOfPropertyChange(() => ShowExceptionMsg);
            }
        }

        string exceptionMsg;
        public string ExceptionMsg
        {
            get => exceptionMsg;
            set
            {
                exceptionMsg = value;
                NotifyOfPropertyChange(() => ExceptionMsg);
            }
        }
        #endregion Properties

        #region Ctor/Init.

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowExplorerViewModel"/> class.
        /// </summary>
        /// <param name="migrationBaseFactory">The migration base factory.</param>
        /// <param name="spContentManager">The sharepoint content manager.</param>
        /// <param name="siteObject">The site object type.</param>
        /// <param name="dialogManager">The dialog manager.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="parentViewModelId">The parent view model id.</param>
        /// <param name="position">The explorer position.</param>
        public WorkflowExplorerViewModel(IMigrationBaseFactory migrationBaseFactory, 
                                          ISPDataProvider spContentManager, 
                                          SharePointSiteObject siteObject, 
                                          IMetroDialogManager dialogManager, 
                                          IEventAggregator eventAggregator, 
                                          Guid parentViewModelId, 
                                          ExplorerPosition position) : 
            base(migrationBaseFactory, eventAggregator, position, parentViewModelId)
        {
            // SPContentManager and ObjectType are stored first because PoppulateWorkflows, refresh
            // and delete all read them.
            SPContentManager = spContentManager;
            ObjectType = siteObject;
            EventAggregator.Subscribe(this);
            CookieHelper = new ConnectionCookieHelper(MigrationBaseFactory);
            // Not awaited: the load runs until its first await, then finishes later while the
            // constructor continues.
            PoppulateWorkflows(spContentManager, siteObject);
            // Resolves the current web on a thread-pool thread, separate from the workflow load.
            Task.Run(() => GetCurrentWeb(SPContentManager.Connection));
            SelectedItems = new BindableCollection<SKWorkFlow>();
            SiteUrl = spContentManager.Connection.SiteUrl;
            CurrentSharePointVersion = spContentManager.Connection.SPVersion;
            DialogManager = dialogManager;
        }

        /// <summary>
        /// Shared by the constructor, RefreshCollection and DeleteItem; IsBusy is always cleared in
        /// finally, whether the load succeeds, fails or stops at the consent check.
        /// </summary>
        private async Task PoppulateWorkflows(ISPDataProvider spContentManager, SharePointSiteObject siteObject)
        {
            try
            {
                IsBusy = true;
                // HasErrors is reset here and checked after the cookie await; if it is true there,
                // the list is left untouched and the consent message is shown instead.
                ShowExceptionMsg = HasErrors = false;
                spContentManager.Connection = await GetConnectionCookies(spContentManager.Connection);
                if (!HasErrors)
                {
                    WorkFlows = null;
                    // The service call runs on a worker thread; its result is wrapped in a new
                    // collection so the grid binds to a fresh instance.
                    WorkFlows = new BindableCollection<SKWorkFlow>(await Task.Run(() => spContentManager.GetWorkflows()));
                    // RawWorkflows refers to the same collection instance as WorkFlows until a
                    // search replaces WorkFlows.
                    RawWorkflows = WorkFlows;
                    HasItems = WorkFlows.Count > 0;
                    IsBusy = false;
                }
                else
                {
                    ExceptionMsg = "The Cyrenex App requires permissions. Please review and Consent to perform the migrations.";
                    ShowExceptionMsg = true;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                // Any failure during cookie retrieval or loading is logged and its message shown
                // in the pane.
                CreateExceptionObject(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }

        }

        private void CreateExceptionObject(string message)
        {
            ExceptionMsg = message;
            ShowExceptionMsg = true;
        }
        #endregion Ctor/Init.

        #region Files/Folder View: Helper Methods.


        /// <summary>
        /// Opens the URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        public void OpenUrl(string url)
        {
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    // Appends the workflow settings page path directly to url, so url must end
                    // with a slash; SharePoint 2010 uses the path without the 15 segment, every
                    // other version uses the 15 path.
                    System.Diagnostics.Process.Start((CurrentSharePointVersion == SharePointVersion.SharePoint2010) ? url + "_layouts/wrksetng.aspx" : url + "_layouts/15/wrksetng.aspx");
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }

        #endregion Files/Folder View: Helper Methods.

        #region Operation Methods.

        /// <summary>
        /// Refreshes the collection.
        /// </summary>
        public async void RefreshCollection()
        {
            // Closes any open search before reloading, since the reload replaces WorkFlows with
            // the unfiltered list.
            IsSearchEnabled = false;
            await PoppulateWorkflows(SPContentManager, ObjectType);
        }


        /// <summary>
        /// Called when [item selected].
        /// </summary>
        /// <param name="selectedItems">The selected items.</param>
        public void OnItemSelected(IList selectedItems)
        {
            // Rebuilds SelectedItems in place from the grid's selection. Example: one row gives
            // SelectedItem that workflow and a count of 1; three rows give SelectedItem null and a
            // count of 3, which shows the multi-selection indicator.
            SelectedItems.Clear();
            SelectedItems.AddRange(selectedItems.Cast<SKWorkFlow>());
            SelectedItem = SelectedItems.Count == 1 ? SelectedItems.FirstOrDefault() : null;
            // Set last because its setter also raises change notices for both visibility
            // properties, which read the values set above.
            SelectedItemsCount = SelectedItems.Count();
        }

        /// <summary>
        /// Closes the search dialog.
        /// </summary>
        public async void CloseSearch()
        {
            IsSearchEnabled = false;
            IsBusy = true;
            // The one-second pause happens only when a filter could have been active, that is when
            // items exist and text was entered.
            if (HasItems && !string.IsNullOrEmpty(SearchText))
                await Task.Delay(1000);
            // Restores the unfiltered list from the last load.
            WorkFlows = RawWorkflows;
            HasItems = WorkFlows.Count > 0;
            IsBusy = false;
        }

        /// <summary>
        /// Search data.
        /// </summary>
        public override void Search()
        {
            // The search box opens only when there is something to search; the text is cleared
            // either way.
            if (HasItems) IsSearchEnabled = true;
            SearchText = null;
        }


        /// <summary>
        /// Search data.
        /// </summary>
        public void SearchData(KeyEventArgs e)
        {
            try
            {
                // Filters only on the Return key with non-blank text; matching is case-insensitive
                // by lower-casing both sides, and SearchText itself is replaced by its lower-case
                // form.
                if (Key.Return == e.Key && !string.IsNullOrWhiteSpace(SearchText))
                {
                    SearchText = SearchText.ToLower();
                    WorkFlows = null;
                    WorkFlows = new BindableCollection<SKWorkFlow>(RawWorkflows.Where(w => w.Name.ToLower().Contains(SearchText)));
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                // Guarded against null because WorkFlows is set to null before filtering and stays
                // null if the filter throws.
                HasItems = WorkFlows != null && WorkFlows.Count > 0;
            }
        }

        public void ViewItemDetailsDialog()
        {
            // SelectedItem is null unless exactly one workflow is selected, so the message can
            // carry no item.
            if (ObjectType == SharePointSiteObject.WorkFlow && !HasErrors)
                EventAggregator.PublishOnUIThread(new ShowSiteItemPropertiesMessage
                {
                    Item = SelectedItem,
                    ObjectType = ObjectType,
                    ViewModelId = MigrationConfig.Id
                });
        }
        #endregion Operation Methods.

        /// <summary>
        /// Called when [delete item].
        /// </summary>
        /// <param name="keyArgs">The key arguments.</param>
        public async void DeleteItem(KeyEventArgs keyArgs)
        {
            // Only the Delete key triggers deletion; ConfigureAwait(true) keeps the continuation
            // on the UI context that the bound properties need.
            if (keyArgs.Key == Key.Delete)
                await DeleteItem().ConfigureAwait(true);
        }

        /// <summary>
        /// Called when [delete item].
        /// </summary>
        public async Task DeleteItem()
        {
            IsBusy = true;
            // IsBusy is raised before the confirmation; the else branch clears it when the user
            // cancels.
            var result = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, SKConstant.DeleteConfirmMessage, 80), this).ConfigureAwait(true);
            if (result == MetroDialogResult.Ok)
            {
                try
                {
                    // Deletes one workflow at a time, each on a worker thread; an exception stops
                    // the loop, so later selected workflows are not attempted.
                    foreach (var workflow in SelectedItems)
                    {
                            await Task.Run(() => SPContentManager.DeleteWorkflow(workflow));
                    }
                }
                catch (Exception ex)
                {
                    await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, ex, ex.GetExceptionMessage()), this);
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    // Reloads in finally so the list reflects whatever was deleted, even after a
                    // failure.
                    await PoppulateWorkflows(SPContentManager, ObjectType);
                    IsBusy = false;
                }
            }
            else
            {
                IsBusy = false;
            }
        }



        #region Drag and Drop Hanbdlers

        /// <summary>
        /// Drags the over.
        /// </summary>
        /// <param name="dropInfo">The drop information.</param>
        public void DragOver(IDropInfo dropInfo)
        {
            // When this pane is itself the drag source, the drop effect is None, so items cannot
            // be dropped back onto it.
            if (dropInfo.Data != null)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = IsDragSource ? DragDropEffects.None : DragDropEffects.All;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            // Publishes the drop as a message carrying this pane's configuration id and object
            // type for subscribers to handle.
            if (!IsDragSource)
            {
                var sharePointSiteObject = new DraggedMessage
                {
                    ViewModelId = MigrationConfig.Id,
                    SharePointSiteObject = ObjectType
                };

                EventAggregator.PublishOnUIThread(sharePointSiteObject);
            }
        }

        #endregion Drag and Drop Hanbdlers
    }
}
