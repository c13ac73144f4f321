/*
 * Runs the managed-metadata actions of the migration screen: a post-copy check of term groups,
 * term sets or terms, an export of the selected taxonomy to an Excel file, and an import of terms
 * from Excel. It also keeps the report counters current as transferred items are saved. Each
 * action follows the same order: set ActionType, call PrepareForMigration, fill MigrationConfig,
 * add the report row, start StartListening on a background task and run the migrator. It then
 * calls FinishAddItems and awaits that task before reading the final status.
 * SaveQueuedTransferredItem, the override that receives queued item saves, stores them through
 * MigrationHistoryManager and feeds UpdateStatistics. Failed and warning rows there can reach
 * CancelIfRequested, which cancels the shared CancelSource that the running action's token comes
 * from.
 */
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Extensions;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Task = System.Threading.Tasks.Task;
using Caliburn.Micro;
using ToastNotifications.Core;
using ToastNotifications.Position;
using Microsoft.Win32;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrateViewModel : MigrationBaseScreen, IHandle<SKMigrationTemplate>, IHandle<CloseDialogMessage>, IHandle<ExportToExcelMessage>, IHandle<StartPostCheckMigrationMessage>
    {
        /// <summary>
        /// Checks migrated managed metadata against the target term store. It works from the type
        /// of the first selected source item and reports into a PostCopy session.
        /// </summary>
        public async Task PostCopyManagedMetadata()
        {
            // Nothing runs, not even the finally block, unless the low-disk-space check returns
            // true.
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {

                // This return sits outside the try, so a second call made while a check is open
                // leaves the running check's finally block and report untouched.
                if (IsAlreadyOpnedPopup)
                    return;
                try
                {
                    // ActionType must be PostCopy before PrepareForMigration and before any items
                    // arrive, because SaveQueuedTransferredItem only counts added rows for
                    // PostCopy, Synchronize and the checks.
                    ActionType = ActionType.PostCopy;
                    PrepareForMigration();


                    // If there is no selection or no target explorer, no migrator runs, but the
                    // finally block below still updates the report and shows the completion
                    // dialog.
                    if (SourceManagedMetadataExplorer.SelectedItems.Count > 0 && TargetManagedMetadataExplorer != null && !IsAlreadyOpnedPopup)
                    {
                        // The flag is set before any await, so a re-entrant call that gets past
                        // the check at the top returns early. The finally block clears it again.
                        IsAlreadyOpnedPopup = true;
                        MigrationConfig.ActionType = ActionType;
                        MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceManagedMetadataExplorer.WebId);
                        MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetManagedMetadataExplorer.WebId);
                        MigrationConfig.Template = MigrationTemplate;
                        MigrationConfig.CancellationToken = CancelSource.Token;
                        MigrationConfig.cts = CancelSource;
                        // Mappings already loaded on the screen take precedence; the saved
                        // mappings are only fetched when the property is null.
                        MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                        MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                        MigrationConfig.InitializeReport(MigrationSessionType.PostCopy);
                        await SetRootSiteUrl();
                        // The listener must be running before the migrator starts so the items it
                        // queues are drained. It is stopped later by FinishAddItems.
                        BlockingCollectionHandle = Task.Run(StartListening);

                        // Only the first entry of ManagedDataGroupSet is used, so the explorer
                        // must hold at least one. Each group on the mapped store gets an empty
                        // TermSets list, so the migrator receives groups without their term sets.
                        SKTermStore sourceTermStore = SourceManagedMetadataExplorer.ManagedDataGroupSet[0].MapTo<SKTermStore>();
                        if (sourceTermStore.TermGroups != null)
                            foreach (SKTermGroup item in sourceTermStore.TermGroups)
                            {
                                item.TermSets = new List<SKTermSet>();
                            }

                        // The target store is given empty TermSets in the same way, so both stores
                        // passed to the migrator have the same shape.
                        SKTermStore destTermStore = TargetManagedMetadataExplorer.ManagedDataGroupSet[0].MapTo<SKTermStore>();
                        if (destTermStore.TermGroups != null)
                            foreach (SKTermGroup item in destTermStore.TermGroups)
                            {
                                item.TermSets = new List<SKTermSet>();
                            }

                        using (var skMigrator = MigrationBaseFactory.GetInstance<ISKTaxonomyPostMigrator>())
                        {

                            // The branch is chosen by the runtime type of the first selected item
                            // alone. Only term groups, term sets and terms start a check, and any
                            // other selection runs no migrator.
                            if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTermGroup))
                            {
                                // The report row is added with the control type of the branch,
                                // here TermGroup, before the check starts so that later Update
                                // saves have a row to change.
                                await GenerateReport(new MigrationReportSaveEventArgs
                                {
                                    Report = MigrationConfig.Report,
                                    SaveMode = SaveMode.Add,
                                    ControlType = SharePointSiteObject.TermGroup
                                });

                                var groupItem = SourceManagedMetadataExplorer.SelectedItems[0];


                                // Every selected item is cast to MetaDataTermGroup. A mixed
                                // selection would throw InvalidCastException here, which the
                                // general catch turns into Failed.
                                await skMigrator.StartTermGroupPostMigrationCheck(SourceManagedMetadataExplorer.SelectedItems.Select(t => (MetaDataTermGroup)t).Select(t =>
                                    t.MapTo<SKTermGroup>()).ToList(), sourceTermStore, destTermStore);
                            }
                            else if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTermSet))
                            {
                                await GenerateReport(new MigrationReportSaveEventArgs
                                {
                                    Report = MigrationConfig.Report,
                                    SaveMode = SaveMode.Add,
                                    ControlType = SharePointSiteObject.TermSet
                                });

                                // Term sets come from the explorer's TermSetGroups rather than
                                // from SelectedItems, and they are checked against the target
                                // explorer's current term group.
                                await skMigrator.StartTermSetPostMigrationCheck(SourceManagedMetadataExplorer.TermSetGroups.ToList(), TargetManagedMetadataExplorer.CurrentTermGroup.MapTo<SKTermGroup>(),
                                       sourceTermStore, destTermStore);
                            }
                            else if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTerm))
                            {
                                await GenerateReport(new MigrationReportSaveEventArgs
                                {
                                    Report = MigrationConfig.Report,
                                    SaveMode = SaveMode.Add,
                                    ControlType = SharePointSiteObject.Term
                                });

                                // Terms go through the dedicated converter instead of MapTo, and
                                // are checked between the source and target explorers' current
                                // term sets.
                                await skMigrator.StartTermPostMigrationCheck(SourceManagedMetadataExplorer.SelectedItems.Select(t => AutoMapperBootstrapper.ConvertMetaDataTermToSKTerm( t as MetaDataTerm)).ToList(), SourceManagedMetadataExplorer.CurrentTermSet.MapTo<SKTermSet>(), TargetManagedMetadataExplorer.CurrentTermSet.MapTo<SKTermSet>(), sourceTermStore, destTermStore);

                            }
                        }

                        // FinishAddItems ends the listener's input, and awaiting the handle lets
                        // every queued item be saved and counted before the status is taken from
                        // the config.
                        MigrationConfig.FinishAddItems();
                        await BlockingCollectionHandle;

                        SetMigrationStatusFromConfig();
                    }
                }
                catch (OperationCanceledException)
                {
                    // The catch blocks also close the queue and await the listener, so the
                    // background task does not stay blocked on an unfinished collection.
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;

                    MigrationConfig.Logger.LogError("MigrateMetaData: Opeartion Cancelled by User");
                    MigrationStatus = MigrationStatus.Cancelled;
                }
                catch (Exception e)
                {
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;

                    MigrationConfig.Logger.LogException(e);
                    MigrationStatus = MigrationStatus.Failed;
                }
                finally
                {
                    // The finally block runs on success, cancellation and failure alike. It closes
                    // the report row with an Update save and shows the dialog for the current
                    // ActionType.
                    IsAlreadyOpnedPopup = false;
                    await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Update });
                    NotifyMigrationCompleted();

                    ShowMigrationCompletionDialog(ActionType);
                    IsTurbo = false;
                }
            }

        }
		
        /// <summary>
        /// Exports the selected managed metadata to an Excel file picked in a save dialog. The run
        /// is recorded as a Copy session whose destination is the file.
        /// </summary>
        private async void ExportMMDTOExcel()
        {
            // _isExportMMDDialogOpened keeps a second save dialog from opening while the first is
            // still shown.
            if (SourceManagedMetadataExplorer.SelectedItems.Count > 0 && !_isExportMMDDialogOpened)
            {
                var dialog = new Microsoft.Win32.SaveFileDialog { FileName = Constant.ManagedMetaData };
                dialog.FilterExcel();
                _isExportMMDDialogOpened = true;
                var dr = dialog.ShowDialog();
                if (dr == true)
                {
                    // The flag is cleared as soon as a file is accepted. If the dialog is
                    // cancelled, the clear after this block does the same.
                    _isExportMMDDialogOpened = false;
                    try
                    {
                        // While _isMetaDataExport is true, CancelIfRequested returns at once, so
                        // warnings or errors during an export never cancel it silently.
                        _isMetaDataExport = true;
                        var exportFileName = dialog.FileName;
                        MigrationConfig.Logger.LogInfoMessage("ExportMMDTOExcel: Migration of managed metadata from SharePoint to Excel Started");

                        ActionType = ActionType.Copy;

                        PrepareForMigration();


                        // The report's destination name is the text after the last backslash, e.g.
                        // C:\Exports\Terms.xlsx gives Terms.xlsx. With no backslash, LastIndexOf
                        // returns -1, so the whole path is used.
                        MigrationConfig.CurrentDestinationWeb = new SKWebInfo(exportFileName, exportFileName.Substring(exportFileName.LastIndexOf("\\", StringComparison.Ordinal) + 1), "");
                        MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceManagedMetadataExplorer.SiteUrl, SourceConnection.SiteName, SourceManagedMetadataExplorer.WebId);
                        MigrationConfig.SourceConnection = SourceConnection;
                        MigrationConfig.InitializeReport();
                        MigrationConfig.CancellationToken = CancelSource.Token;

                        // Here the report row is added before the listener starts, and before the
                        // branch is known, with no control type.
                        await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Add });
                        BlockingCollectionHandle = Task.Run(StartListening);

                        using (var skMigrator = MigrationBaseFactory.GetInstance<ISKTaxonomyMigrator>())
                        {

                            if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTermGroup))
                            {
                                // Every selected group is cast to MetaDataTermGroup, so a mixed
                                // selection throws and ends as Failed.
                                await skMigrator.ExportTerms(SourceManagedMetadataExplorer.SelectedItems.Select(t =>
                                    ((MetaDataTermGroup)t).MapTo<SKTermGroup>()).ToList(), exportFileName);
                            }
                            else if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTermSet))
                            {
                                // For term sets the export takes the explorer's TermSetGroups, not
                                // SelectedItems, as in the post-copy check.
                                await skMigrator.ExportTerms(SourceManagedMetadataExplorer.TermSetGroups.ToList(), exportFileName);
                            }
                            else if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataGroupSet))
                            {
                                // Selecting the group set passes null in place of a group list.
                                await skMigrator.ExportTerms(null, exportFileName);
                            }
                        }
                        MigrationConfig.FinishAddItems();
                        await BlockingCollectionHandle;

                        SetMigrationStatusFromConfig();
                    }
                    catch (OperationCanceledException)
                    {
                        MigrationConfig.FinishAddItems();
                        await BlockingCollectionHandle;

                        MigrationConfig.Logger.LogError("ExportMMDTOExcel: Opeartion Cancelled by User");
                        MigrationStatus = MigrationStatus.Cancelled;
                    }
                    catch (Exception e)
                    {
                        MigrationConfig.FinishAddItems();
                        await BlockingCollectionHandle;

                        MigrationConfig.Logger.LogException(e);
                        MigrationStatus = MigrationStatus.Failed;
                    }
                    finally
                    {
                        var report = MigrationConfig.Report;
                        if (MigrationStatus == MigrationStatus.Cancelled)
                        {
                            // A cancelled export has every counter and the size reset to 0 before
                            // the final Update, so the report shows no partial results.
                            report.Success = report.Warning = report.PartiallyCopied = report.Error = 0;
                            report.Size = 0;
                        }

                        await GenerateReport(new MigrationReportSaveEventArgs { Report = report, SaveMode = SaveMode.Update });
                        NotifyMigrationCompleted();

                        ShowMigrationCompletionDialog(ActionType);
                        // IsBusy and _isMetaDataExport are cleared together, so silent-cancel
                        // rules apply again to the next copy.
                        IsBusy = _isMetaDataExport = false;
                    }
                }
                _isExportMMDDialogOpened = false;
            }
        }


        /// <summary>
        /// Imports terms from the Excel file in _taxonomyImportOptions into the target term store
        /// as a Copy session. There is no source web.
        /// </summary>
        private async void ImportTermFromExcel()
        {
            try
            {
                // _isMetaDataImport makes CancelIfRequested read the silent-mode behaviour from
                // _taxonomyImportOptions instead of the migration template.
                _isMetaDataImport = true;
                ActionType = ActionType.Copy;
                PrepareForMigration();

                // The source is a file, so CurrentSourceWeb is null and the report's source fields
                // are filled from the Excel path below.
                MigrationConfig.CurrentSourceWeb = null;
                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(targetConnection.SiteUrl, targetConnection.SiteName, TargetManagedMetadataExplorer.WebId);
                // ActionType was just set to Copy, so this expression gives
                // MigrationSessionType.Copy.
                MigrationConfig.InitializeReport(ActionType == ActionType.Copy
                    ? MigrationSessionType.Copy
                    : ActionType == ActionType.Synchronize
                        ? MigrationSessionType.Synchronize
                        : MigrationSessionType.PostCopy);
                // SourceName is the file name after the last backslash, and SourceUrl keeps the
                // full path.
                MigrationConfig.Report.SourceName = _taxonomyImportOptions.ExcelFilePath.Substring(_taxonomyImportOptions.ExcelFilePath.LastIndexOf("\\", StringComparison.Ordinal) + 1);
                MigrationConfig.Report.SourceUrl = _taxonomyImportOptions.ExcelFilePath;
                MigrationConfig.CancellationToken = CancelSource.Token;
                await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Add });
                BlockingCollectionHandle = Task.Run(StartListening);

                using (var skMigrator = MigrationBaseFactory.GetInstance<ISKTaxonomyMigrator>())
                {
                    // The Excel manager is taken from the IoC container for each import and passed
                    // to the migrator with the import options.
                    await skMigrator.ImportTermsFromExcel(_taxonomyImportOptions, IoC.Get<IExcelManager>());
                }
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;

                SetMigrationStatusFromConfig();
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;

                MigrationConfig.Logger.LogError("ExportMMDTOExcel: Opeartion Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
            }
            catch (Exception e)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;

                MigrationConfig.Logger.LogException(e);
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Update });
                NotifyMigrationCompleted();
                // The target explorer is refreshed in every outcome, so terms created before a
                // cancel or failure also appear.
                TargetManagedMetadataExplorer.RefreshCollection();
                ShowMigrationCompletionDialog(ActionType);
                // Clearing _isMetaDataImport returns CancelIfRequested to the template's behaviour
                // for later runs.
                _isMetaDataImport = IsBusy = false;
            }
        }

        /// <summary>
        /// Items arrive either singly (Items null) or as a list. Add updates the counters only for
        /// Synchronize, PostCopy and the checks. Update and AddOrUpdate always update them; Save and Append
        /// (a row's final state, as the migrators send it after its first Add) are updates.
        /// Exceptions are logged and not rethrown, and the UI is refreshed in every case.
        /// </summary>
        protected override async Task SaveQueuedTransferredItem(TransferredItemSaveEventArgs e)
        {
            try
            {
                // Each mode stores first and counts afterwards. If storing throws, the counters
                // for that save are skipped, the exception is logged, and UpdateUI still runs.
                switch (e.SaveMode)
                {
                    case SaveMode.Add:
                        if (e.Items == null)
                        {
                            // A single added item is stamped with the report id as its SessionId
                            // before it is stored, linking the row to this session's report.
                            e.Item.SessionId = e.ReportId;
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Item);
                            // The checks send each row once, in its final state, so their rows count here.
                            if (ActionType == ActionType.Synchronize || ActionType == ActionType.PostCopy || IsCheck)
                            {
                                UpdateStatistics(e.Item);
                            }

                        }
                        else if (e.Items != null)
                        {
                            // A list of added items goes through the aggregated path, which counts
                            // by status only.
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Items);
                            if (ActionType == ActionType.Synchronize || ActionType == ActionType.PostCopy || IsCheck)
                                UpdateStatistics(e.Items, isUpdate: false);
                        }
                        break;
                    case SaveMode.Update:
                    case SaveMode.Save:
                    case SaveMode.Append:
                        if (e.Items == null)
                        {
                            e.Item.SessionId = e.ReportId;
                            // Single updates are keyed by the item's ItemId and always count,
                            // whatever the ActionType.
                            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Item, e.Item.ItemId);
                            UpdateStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.UpdateTransferredItemDetailsAsync(e.Items);
                            // Updated lists are counted item by item, so each row gets the full
                            // per-object handling of the single-item method.
                            UpdateStatistics(e.Items, isUpdate: true);
                        }
                        break;
                    case SaveMode.AddOrUpdate:
                        if (e.Items == null)
                        {
                            // Unlike the Add and Update single-item branches, this branch stores
                            // the item with its SessionId as sent.
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Item);
                            UpdateStatistics(e.Item);
                        }
                        else
                        {
                            await MigrationHistoryManager.SaveTransferredItemDetailsAsync(e.Items);
                            UpdateStatistics(e.Items, isUpdate: true);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                UpdateUI();
            }
        }

        /// <summary>A pre- or post-migration check is running (its rows are final when first sent).</summary>
        private bool IsCheck => ActionType == ActionType.PreCheck || ActionType == ActionType.CopyPreMigration || ActionType == ActionType.PostCheck;

        /// <summary>
        /// Adds one item's outcome to MigrationConfig.Report and ends by recomputing Success from
        /// ItemCount plus SiteObjectCount.
        /// </summary>
        private void UpdateStatistics(TransferredItem item)
        {
            // SiteInfo rows are stored but change no counter.
            if (item.SPObject == SharePointSiteObject.SiteInfo)
            {
                return;
            }
            // A row in its final state counts as processed (the completion dialog shows it).
            if (item.Status != ItemMigrationStatus.InProgress)
                MigrationConfig.Report.ItemsProcessed++;

            // Terms and personal, group and modern group sites count as items and raise
            // ListItemsMigrated. Any other object counts as a site object.
            switch (item.Status)
            {
                case ItemMigrationStatus.Success:
                    switch (item.SPObject)
                    {
                        case SharePointSiteObject.Term:
                        case SharePointSiteObject.PersonalSite:
                        case SharePointSiteObject.GroupSite:
                        case SharePointSiteObject.ModernGroupSite:
                            MigrationConfig.Report.ItemCount++;
                            ListItemsMigrated++;
                            break;
                        default:
                            MigrationConfig.Report.SiteObjectCount++;
                            break;
                    }
                    // Size is kept in megabytes, e.g. 5,242,880 bytes adds 5.0. UpdateDataConsumed
                    // receives the raw byte count.
                    MigrationConfig.Report.Size += item.Size / 1024d / 1024d;
                    UpdateDataConsumed(item.Size);
                    break;

                case ItemMigrationStatus.PartialSuccess:
                    switch (item.SPObject)
                    {
                        case SharePointSiteObject.Term:
                        case SharePointSiteObject.PersonalSite:
                        case SharePointSiteObject.GroupSite:
                        case SharePointSiteObject.ModernGroupSite:
                            // Partial successes of item-type objects go to PartiallyCopied, not
                            // ItemCount, so they are left out of the recomputed Success total.
                            MigrationConfig.Report.PartiallyCopied++;
                            ListItemsMigrated++;
                            break;
                        default:
                            MigrationConfig.Report.SiteObjectCount++;
                            break;
                    }
                    MigrationConfig.Report.Size += item.Size / 1024d / 1024d;
                    UpdateDataConsumed(item.Size);
                    break;

                case ItemMigrationStatus.Warning:
                    MigrationConfig.Report.Warning++;
                    // Only warnings and failures can start a silent cancel, and they add no size.
                    CancelIfRequested(ItemMigrationStatus.Warning);
                    break;

                case ItemMigrationStatus.Failed:
                    MigrationConfig.Report.Error++;
                    CancelIfRequested(ItemMigrationStatus.Failed);
                    break;
                // In-progress term groups and term sets raise SiteObjectCount, and terms raise
                // ItemCount, though ItemsProcessed stays unchanged for them.
                case ItemMigrationStatus.InProgress:
                    switch (item.SPObject)
                    {
                        case SharePointSiteObject.TermGroup:
                        case SharePointSiteObject.TermSet:
                            MigrationConfig.Report.SiteObjectCount++;
                            break;
                        case SharePointSiteObject.Term:
                            MigrationConfig.Report.ItemCount++;
                            break;
                    }
                    break;
            }
            // Success is recomputed rather than incremented, e.g. ItemCount 12 and SiteObjectCount
            // 3 give 15.
            MigrationConfig.Report.Success = MigrationConfig.Report.ItemCount + MigrationConfig.Report.SiteObjectCount;


        }

        /// <summary>
        /// Cancels the migration in silent mode when the configured behaviour asks for it
        /// </summary>
        /// <param name="status">migration status</param>
        public override void CancelIfRequested(ItemMigrationStatus status)
        {
            // Silent cancel applies only to copies, and at most once per run, because
            // IsCancelledByBehaviour is set when it fires. Tabs 0 to 7 share one rule. Any other
            // tab never cancels.
            // Web and list copies run as CopyMigration, site collections as TransferSiteCollection, the term store as Migrate.
            if ((ActionType == ActionType.Copy || ActionType == ActionType.Migrate || ActionType == ActionType.CopyMigration || ActionType == ActionType.TransferSiteCollection) && !IsCancelledByBehaviour)
            {
                // A Failed status reads ErrorBehaviour, and any other status, in practice Warning,
                // reads WarningBehaviour.
                bool shouldCancel;
                switch (SelectedTabIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        shouldCancel = false;
                        if (_isMetaDataExport)
                            return;
                        if (_isMetaDataImport)
                            shouldCancel = status == ItemMigrationStatus.Failed
                                ? _taxonomyImportOptions.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.Cancel
                                : _taxonomyImportOptions.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.Cancel;
                        else
                            shouldCancel = status == ItemMigrationStatus.Failed
                                ? MigrationTemplate.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.Cancel
                                : MigrationTemplate.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.Cancel;

                        if (!shouldCancel) return;
                        // Cancelling CancelSource cancels the token the running action placed in
                        // MigrationConfig. The flags set next stop this rule from firing again and
                        // mark the cancellation as under way.
                        CancelSource.Cancel();
                        IsCancellationInProgress = IsCancelledByBehaviour = true;
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Counts a list of items. With isUpdate it defers to the single-item method for each item.
        /// Otherwise it only adds status totals.
        /// </summary>
        private void UpdateStatistics(List<TransferredItem> items, bool isUpdate)
        {
            if (isUpdate)
            {
                foreach (TransferredItem item in items)
                {
                    UpdateStatistics(item);
                }
                return;
            }

            // In the aggregated path, successes and partial successes both raise ItemCount.
            // SiteInfo rows are not skipped, no size or site objects are added, and
            // CancelIfRequested is not called.
            var success = items.Count(i => i.Status == ItemMigrationStatus.Success || i.Status == ItemMigrationStatus.PartialSuccess);
            var warnings = items.Count(i => i.Status == ItemMigrationStatus.Warning);
            var failed = items.Count(i => i.Status == ItemMigrationStatus.Failed);
            MigrationConfig.Report.ItemCount += success;
            // Example: 3 successes, 1 partial, 2 failed and 1 in progress add 4 to ItemCount, 6 to
            // ItemsProcessed, 0 to Warning and 2 to Error.
            MigrationConfig.Report.ItemsProcessed += items.Count(i => i.Status != ItemMigrationStatus.InProgress);
            MigrationConfig.Report.Success = MigrationConfig.Report.ItemCount + MigrationConfig.Report.SiteObjectCount;
            MigrationConfig.Report.Warning += warnings;
            MigrationConfig.Report.Error += failed;

        }
    }
}
