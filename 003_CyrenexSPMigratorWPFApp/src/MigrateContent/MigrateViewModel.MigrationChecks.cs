/*
 * Runs the inventory, pre-migration check and post-migration check flows of the migrate screen,
 * and adds each saved inventory item to the running report totals. The inventory and list
 * post-check runners share one pattern: set up MigrationConfig, save a new report, start a
 * listener task kept in BlockingCollectionHandle, run the migrator inside a using block, then
 * signal that no more items will be added and await the listener before the status is set. The
 * catch paths repeat that signal-and-await, and each finally block updates the report, notifies
 * completion and shows the completion dialog. PreMigrationCheck and PostMigrationCheck choose
 * which copy-options dialog, if any, to open from the kinds of selected nodes, holding IsBusy
 * while they run. Item saves go to the history store and then raise the Success, Warning and Error
 * counters on MigrationConfig.Report.
 */
using Autofac;
using AutoMapper;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Extensions;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.PreMigration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Inventory;
using Cyrenex.SPMigrator.SKModels.Inventory;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Export;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ToastNotifications.Core;
using System.Net.Http.Headers;
using System.Net.Http;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrateViewModel : MigrationBaseScreen, IHandle<SKMigrationTemplate>, IHandle<CloseDialogMessage>, IHandle<ExportToExcelMessage>, IHandle<StartPostCheckMigrationMessage>
    {
        /// <summary>
        /// Runs an inventory as a producer and consumer pair: the migrator fills
        /// MigrationConfig.SPInventoryItems while StartSPInventoryListening drains it on a worker
        /// task. When nothing is selected or a migration is already in progress, only the finally
        /// block runs, so the report update, notification and completion dialog still happen.
        /// </summary>
        private async Task StartPreparingInventory(ImportCopyOptionsMessage importCopyOptionsMessage)
        {
            try
            {
                if (SourceExplorer.SelectedResources.Count > 0 && !IsMigrationInProgress)
                {
                    IsInventoryStatistics = true;
                    PrepareForMigration();
                    // One chained assignment sets both the config's and the view model's
                    // ActionType; the finally block later passes ActionType to the completion
                    // dialog.
                    MigrationConfig.ActionType = ActionType = ActionType.Inventory;
                    // The site URL is made to end with one slash, e.g. "/sites/a" becomes
                    // "/sites/a/", while a URL already ending in "/" is kept as is.
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : SourceExplorer.SiteUrl + "/", SourceExplorer.SiteName, SourceExplorer.WebId);
                    // The config holds both the token and its source, so code that receives
                    // MigrationConfig can both observe and request cancellation of this run.
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    // The report must exist before the next line writes its DestinationName and
                    // before GenerateReport saves it.
                    MigrationConfig.InitializeReport(MigrationSessionType.Inventory, MigrationModule.List);
                    // No destination web is set for an inventory, so the destination name field
                    // carries the SharePoint version from the options message as text.
                    MigrationConfig.Report.DestinationName = importCopyOptionsMessage.SPVersion.ToString();
                    // Saved once as New here and again in Update mode in the finally block, so the
                    // stored report ends with the final counters.
                    await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.New });
                    // The migrator is disposed at the end of this block, before CompleteAdding is
                    // called below.
                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKSharePointInventory>())
                    {
                        // The consumer starts before any inventory call so items are drained while
                        // they are produced; its task is kept so the completion and catch paths
                        // can await it.
                        BlockingCollectionHandle = Task.Run(StartSPInventoryListening);
                        // The entry point is chosen in order: any web application node wins, then
                        // any list or library, otherwise the selection is treated as webs. A
                        // selection holding a web application and a list therefore goes to
                        // StartInventoryOnWebApplication with both nodes.
                        if (SourceExplorer.SelectedResources.Any(web => web.Resource.NodeType == SharePointSiteObject.WebApplication))
                            await skMigrator.StartInventoryOnWebApplication(SourceExplorer.SelectedResources.Select(r => r.Resource).ToList(), importCopyOptionsMessage);
                        else if (SourceExplorer.SelectedResources.Any(web => web.Resource.NodeType == SharePointSiteObject.Library || web.Resource.NodeType == SharePointSiteObject.List))
                            await skMigrator.StartInventoryForLists(SourceExplorer.SelectedResources.Select(r => r.Resource).ToList(), importCopyOptionsMessage);
                        else
                            await skMigrator.StartInventoryForWebs(SourceExplorer.SelectedResources.Select(r => r.Resource).ToList(), importCopyOptionsMessage, new InventoryCommonModel(), new List<string>(), true);
                    }
                    // Signals that the producer is done, then waits for the listener task, so
                    // Completed is set only after the listener has finished.
                    MigrationConfig.SPInventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;
                    MigrationStatus = MigrationStatus.Completed;
                }
            }
            catch (OperationCanceledException)
            {
                // On cancellation the queue is still closed and the listener awaited before the
                // status becomes Aborted.
                MigrationConfig.SPInventoryItems.CompleteAdding();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError($"MigrateLists: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Aborted;
                // Started entries are converted by CnvrtStartedToCancel only when
                // IsCancelledByBehaviour is set.
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                // Any other failure closes the queue and awaits the listener the same way, logs
                // the exception, and leaves MigrationStatus unchanged.
                MigrationConfig.SPInventoryItems.CompleteAdding();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                // Statistics mode is switched off in every outcome before the report is saved for
                // the last time.
                IsInventoryStatistics = false;
                await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Update });
                NotifyMigrationCompleted();
                // Asks subscribers to refresh recent sessions; the message is published on a
                // background thread rather than the UI thread.
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType, false);
            }
        }
        /// <summary>
        /// Persists one queued item or a batch. Exceptions are logged and not rethrown, so they do
        /// not reach the caller, and counters are updated only after a save returns, so an item
        /// whose save throws is not counted.
        /// </summary>
        protected override async Task SaveQueuedInventoryItem(InventoryItemSaveEventArgs<SPInventoryItem> e)
        {
            try
            {
                // New and Append take the same steps; any other SaveMode value falls through the
                // switch and saves nothing.
                switch (e.SaveMode)
                {
                    case SaveMode.New:
                        {
                            if (e.Items == null)
                            {
                                // The single-item path stamps SessionId from ReportId itself;
                                // batch items are saved with whatever SessionId they already
                                // carry.
                                e.Item.SessionId = e.ReportId;
                                await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.Item);
                                UpdateStatistics(e);
                            }
                            else
                            {
                                await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.Items);
                                UpdateStatistics(e.Items);
                            }
                            break;
                        }
                    case SaveMode.Append:
                        {
                            if (e.Items == null)
                            {
                                e.Item.SessionId = e.ReportId;
                                await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.Item);
                                UpdateStatistics(e);
                            }
                            else
                            {
                                await MigrationHistoryManager.SaveInventoryItemDetailsAsync(e.Items);
                                UpdateStatistics(e.Items);
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
        }
        /// <summary>
        /// Batch form: counts items per status and adds the three totals to the report, e.g. a
        /// batch of 3 Success, 1 Warning and 2 Failed raises Success by 3, Warning by 1 and Error
        /// by 2. Other statuses are not counted, and unlike the single-item form it neither skips
        /// pre-checks nor raises ListItemsMigrated.
        /// </summary>
        private void UpdateStatistics(List<SPInventoryItem> items)
        {
            var success = items.Count(i => i.Status == ItemMigrationStatus.Success);
            var warning = items.Count(i => i.Status == ItemMigrationStatus.Warning);
            var failure = items.Count(i => i.Status == ItemMigrationStatus.Failed);
            MigrationConfig.Report.Success += success;
            MigrationConfig.Report.Warning += warning;
            MigrationConfig.Report.Error += failure;
            UpdateUI();
        }
        /// <summary>
        /// Single-item form: during a pre-check nothing is counted; otherwise the item's status
        /// adds one to the matching report total.
        /// </summary>
        private void UpdateStatistics(InventoryItemSaveEventArgs<SPInventoryItem> e)
        {
            if (ActionType == ActionType.PreCheck)
                return;
            switch (e.Item.Status)
            {
                case ItemMigrationStatus.Success:
                    MigrationConfig.Report.Success++;
                    break;
                case ItemMigrationStatus.Warning:
                    MigrationConfig.Report.Warning++;
                    break;
                case ItemMigrationStatus.Failed:
                    MigrationConfig.Report.Error++;
                    break;
            }
            // Raised even when the status matched no case above, so it counts items handled rather
            // than the sum of the three totals.
            ListItemsMigrated++;
            UpdateUI();
        }
        /// <summary>
        /// Opens the copy-options dialog that fits the current selection for a pre-migration check.
        /// ActionType is set to PreCheck before the selection guard, so it changes even when no
        /// check starts.
        /// </summary>
        public async Task PreMigrationCheck()
        {
            // Nothing happens when the low-disk-space check returns false.
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                bool checkStarted = false;
                try
                {
                    ActionType = ActionType.PreCheck;
                    if (SourceExplorer.SelectedResources.Count > 0 && !IsMigrationInProgress && !IsBusy)
                    {
                        IsBusy = true;
                        // Records that this call took the busy flag, so the finally block clears
                        // flags only for a check it started and never for a run that already held
                        // IsBusy.
                        checkStarted = true;
                        // GetAccessibleParentWebs runs on a worker thread through Task.Run,
                        // keeping the UI thread free during the call; its list is passed to every
                        // dialog below.
                        List<string> webUrls = await Task.Run(() => SPContentFactory(TargetConnection, TargetExplorer.SiteUrl, MigrationBaseFactory).GetAccessibleParentWebs());

                        // All returns true for an empty target selection, so a Central
                        // Administration connection with nothing selected on the target also takes
                        // this branch, which opens no dialog.
                        if (TargetConnection.IsCentralAdmin && TargetExplorer.SelectedResources.All(r => r.Resource.NodeType == SharePointSiteObject.ManagedPath))
                        {
                            var srcWeb = SourceExplorer.SelectedResource;
                            if (SourceExplorer.SelectedResources.Count == 1)
                            {
                                var srcUrlName = srcWeb.Resource.SiteUrl.Split('/').Last();
                            }
                        }
                        else if (SourceExplorer.SelectedResources.All(r => r.Resource.NodeType == SharePointSiteObject.Site || r.Resource.NodeType == SharePointSiteObject.Web))
                        {
                            var srcWeb = SourceExplorer.SelectedResource;
                            // The destination shown is the first Web node among the target's
                            // resources; when there is none, its name and URL are passed as null.
                            var destCrntWeb = TargetExplorer.Resources.OfType<ResourceNode>().FirstOrDefault(r => r.Resource.NodeType == SharePointSiteObject.Web);

                            if (SourceExplorer.SelectedResources.Count == 1)
                            {
                                // The source name is the last non-empty URL segment, e.g.
                                // "/sites/hr/team/" yields "team"; RemoveEmptyEntries keeps a
                                // trailing slash from producing an empty name.
                                var srcUrlName = srcWeb.Resource.SiteUrl.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Last();
                                // The first boolean is true in both web branches and false in both
                                // list branches; the second is true only when several sources are
                                // selected.
                                await ViewListCopyOptionsDialogForPrecheck(webUrls, true, false, srcUrlName, destCrntWeb?.Resource?.Name, destCrntWeb?.Resource?.SiteUrl, srcWeb.Resource.Name, ListCopyOptionsFor.Web);
                            }
                            else
                            {
                                // With several sources no single name applies, so the name and URL
                                // arguments are empty and the target web's name goes where the
                                // single case passes the source title.
                                await ViewListCopyOptionsDialogForPrecheck(webUrls, true, true, string.Empty, string.Empty, string.Empty, destCrntWeb?.Resource?.Name, ListCopyOptionsFor.Web);
                            }
                        }
                        else if (SourceExplorer.SelectedResources.All(r => r.Resource.NodeType == SharePointSiteObject.List || r.Resource.NodeType == SharePointSiteObject.Library))
                        {
                            if (SourceExplorer.SelectedResources.Count == 1)
                            {
                                // List and library selections pass the target explorer's site URL
                                // directly rather than a resolved target web node.
                                await ViewListCopyOptionsDialogForPrecheck(webUrls, false, false, string.Empty, string.Empty, TargetExplorer.SiteUrl, SourceExplorer.SelectedResource.Resource.Name, ListCopyOptionsFor.ListItem);
                            }
                            else
                            {
                                await ViewListCopyOptionsDialogForPrecheck(webUrls, false, true, string.Empty, string.Empty, TargetExplorer.SiteUrl, string.Empty, ListCopyOptionsFor.ListItem);
                            }
                        }
                        else
                        {
                            // A selection mixing webs with lists, or holding other node kinds,
                            // matches no branch and only shows a conflict warning.
                            ShowWebAndListConflictWarningDialog();
                        }



                    }
                }
                catch (WebException wex)
                {
                    // Web errors reach the caller after the finally block has cleared the flags;
                    // all other exceptions are logged and swallowed.
                    throw;
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    // Both flags are cleared however the check ended, when this check set them,
                    // so the next check or migration is not blocked.
                    if (checkStarted)
                    {
                        IsBusy = false;
                        IsMigrationInProgress = false;
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same disk-space guard, busy flag and dialog choice as PreMigrationCheck,
        /// with ActionType set to PostCheck before the selection guard.
        /// </summary>
        public async Task PostMigrationCheck()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                bool checkStarted = false;
                try
                {
                    ActionType = ActionType.PostCheck;
                    if (SourceExplorer.SelectedResources.Count > 0 && !IsMigrationInProgress && !IsBusy)
                    {
                        IsBusy = true;
                        checkStarted = true;
                        List<string> webUrls = await Task.Run(() => SPContentFactory(TargetConnection, TargetExplorer.SiteUrl, MigrationBaseFactory).GetAccessibleParentWebs());


                        if (TargetConnection.IsCentralAdmin && TargetExplorer.SelectedResources.All(r => r.Resource.NodeType == SharePointSiteObject.ManagedPath))
                        {
                            var srcWeb = SourceExplorer.SelectedResource;
                            if (SourceExplorer.SelectedResources.Count == 1)
                            {
                                var srcUrlName = srcWeb.Resource.SiteUrl.Split('/').Last();
                            }
                        }
                        else if (SourceExplorer.SelectedResources.All(r => r.Resource.NodeType == SharePointSiteObject.Site || r.Resource.NodeType == SharePointSiteObject.Web))
                        {
                            var srcWeb = SourceExplorer.SelectedResource;
                            var destCrntWeb = TargetExplorer.Resources.OfType<ResourceNode>().FirstOrDefault(r => r.Resource.NodeType == SharePointSiteObject.Web);

                            if (SourceExplorer.SelectedResources.Count == 1)
                            {
                                var srcUrlName = srcWeb.Resource.SiteUrl.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Last();
                                await ViewListCopyOptionsDialogForPrecheck(webUrls, true, false, srcUrlName, destCrntWeb?.Resource?.Name, destCrntWeb?.Resource?.SiteUrl, srcWeb.Resource.Name, ListCopyOptionsFor.Web);

                            }
                            else
                            {
                                await ViewListCopyOptionsDialogForPrecheck(webUrls, true, true, string.Empty, string.Empty, string.Empty, destCrntWeb?.Resource?.Name, ListCopyOptionsFor.Web);
                            }
                        }
                        else if (SourceExplorer.SelectedResources.All(r => r.Resource.NodeType == SharePointSiteObject.List || r.Resource.NodeType == SharePointSiteObject.Library))
                        {
                            if (SourceExplorer.SelectedResources.Count == 1)
                            {
                                await ViewListCopyOptionsDialogForPrecheck(webUrls, false, false, string.Empty, string.Empty, TargetExplorer.SiteUrl, SourceExplorer.SelectedResource.Resource.Name, ListCopyOptionsFor.ListItem);
                            }
                            else
                            {
                                await ViewListCopyOptionsDialogForPrecheck(webUrls, false, true, string.Empty, string.Empty, TargetExplorer.SiteUrl, string.Empty, ListCopyOptionsFor.ListItem);
                            }
                        }
                        else
                        {
                            ShowWebAndListConflictWarningDialog();
                        }
                    }
                }
                catch (WebException wex)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    if (checkStarted)
                    {
                        IsBusy = false;
                        IsMigrationInProgress = false;
                    }
                }
            }
        }
        /// <summary>
        /// Runs the post-migration check for the selected resources with the same
        /// queue-and-listener pattern as the inventory, but first fills in source and target webs,
        /// template, pre-check settings and mappings. It does not check IsMigrationInProgress, and
        /// the completion dialog is always shown for PostCheck.
        /// </summary>
        private async Task StartPostMigrationCheckForLists()
        {
            try
            {
                if (SourceExplorer.SelectedResources.Count > 0)
                {
                    PrepareForMigration();
                    ProgressBarVisibility = Visibility.Collapsed;
                    // Copies whatever ActionType the view model currently holds rather than
                    // setting one here.
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : SourceExplorer.SiteUrl + "/", SourceExplorer.SiteName, SourceExplorer.WebId);
                    // The target URL gets the same trailing-slash rule as the source, e.g.
                    // "/sites/b" becomes "/sites/b/".
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    MigrationConfig.PreCheckConfiguration = _preCheckConfiguration;
                    // People and group mappings are always read from storage for this run.
                    MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                    // Permission level mappings already held by the view model are reused; the
                    // saved ones are fetched only when PermisssionLevelMappings is null.
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                    MigrationConfig.InitializeReport(MigrationSessionType.PostMigration);
                    // SetRootSiteUrl and the New report save both finish before the listener task
                    // is started below.
                    await SetRootSiteUrl();
                    await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.New, ControlType = SharePointSiteObject.List });
                    // This flow uses StartListening and FinishAddItems, where the inventory uses
                    // StartSPInventoryListening and CompleteAdding.
                    BlockingCollectionHandle = Task.Run(StartListening);
                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKListPostMigrator>())
                    {
                        await skMigrator.StartPostMigrationCheckForLists(SourceExplorer.SelectedResources.Select(sr => sr.Resource).ToList());
                    }
                    // The queue is closed before the listener is awaited, here and on each catch
                    // path, so Completed is set only after the listener has finished.
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationStatus = MigrationStatus.Completed;
                }
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError($"StartPostMigrationCheckForLists: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Aborted;
            }
            catch (Exception ex)
            {
                // Other failures are logged through Logger rather than MigrationConfig.Logger, and
                // the status becomes Failed.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                // The report is updated with the List control type it was created with, and
                // IsTurbo is reset after the completion dialog, whatever the outcome.
                await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Update, ControlType = SharePointSiteObject.List });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType.PostCheck, false);
                IsTurbo = false;
            }
        }
    }
}
