/*
 * Runs the check and copy sessions for webs, lists, content types and site columns from the
 * migration view model. Each session method fills the shared MigrationConfig with the action type,
 * source and destination webs, template, cancellation source, mappings and report. It then saves a
 * new-session report, starts StartListening on a background task, and runs a service from
 * MigrationBaseFactory. Once the service returns, it calls FinishAddItems and awaits the listener
 * before setting MigrationStatus. The cancellation and failure paths drain the listener the same
 * way, and each session method's finally block saves an end-session report, notifies completion,
 * publishes UpdateRecentSessions, clears IsTurbo and shows the completion dialog. CopyContentType
 * and CopySiteColumn are the entry points that open option dialogs, and ProceedPrePostMigration
 * routes a dialog's result to the matching check.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.PreMigration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ContentTypeMigrationDialog;
using Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ListCopyOptionsDialog;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent

{
    /// <summary>
    /// MigrateViewModel
    /// </summary>
    public partial class MigrateViewModel : MigrationBaseScreen, IHandle<SKMigrationTemplate>, IHandle<CloseDialogMessage>, IHandle<ExportToExcelMessage>, IHandle<StartPostCheckMigrationMessage>
    {
        /// <summary>
        /// Start PreMigrationCheck
        /// </summary>
        private async Task StartPreMigrationCheckForWebs()
        {
            // Runs one web check session; ActionType decides both which service runs and which
            // report session type is created.
            try
            {
                PrepareForMigration();
                // The progress bar is hidden for web checks; the list check leaves it as it is.
                ProgressBarVisibility = Visibility.Collapsed;
                MigrationConfig.ActionType = ActionType;
                // Both site URLs get a trailing slash when missing, so "/sites/a" is stored as
                // "/sites/a/" and a URL already ending in "/" is kept unchanged.
                MigrationConfig.CurrentSourceWeb = new SKWebInfo((SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : SourceExplorer.SiteUrl + "/"), SourceExplorer.SiteName, SourceExplorer.WebId);
                MigrationConfig.CurrentDestinationWeb = new SKWebInfo((TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/"), TargetExplorer.SiteName, TargetExplorer.WebId);
                MigrationConfig.Template = MigrationTemplate;
                // The services receive both the token and the source that owns it.
                MigrationConfig.CancellationToken = CancelSource.Token;
                MigrationConfig.cts = CancelSource;
                MigrationConfig.PreCheckConfiguration = _preCheckConfiguration;
                // Mappings already held by the view model take priority, with saved ones as the
                // fallback; people-or-group mappings are always reloaded from storage here.
                MigrationConfig.SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();
                MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                // CopyPreMigration gives a PreMigration report; any other action type, such as a
                // post-check, gives a PostMigration report.
                MigrationConfig.InitializeReport(ActionType == ActionType.CopyPreMigration ? MigrationSessionType.PreMigration : MigrationSessionType.PostMigration);
                await SetRootSiteUrl();

                // The new-session report is saved before the listener starts and before any
                // service runs.
                await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.NewSession, ControlType = SharePointSiteObject.Web });
                // StartListening runs on a thread-pool task; every exit path below calls
                // FinishAddItems and then awaits this handle, so the session does not end while
                // the listener is still running.
                BlockingCollectionHandle = Task.Run(StartListening);

                if (ActionType == ActionType.CopyPreMigration)
                {
                    // The factory-created service is disposed when the using block ends, after the
                    // check has been awaited.
                    using (ISKWebPreMigrator skMigrator = MigrationBaseFactory.GetInstance<Cyrenex.SPMigrator.Services.Contracts.PreMigration.ISKWebPreMigrator>())
                    {
                        // Only the Resource of each selected item is passed to the service.
                        await skMigrator.StartWebsPreMigration(SourceExplorer.SelectedResources.Select(sr => sr.Resource).ToList());
                    }
                }
                else
                {
                    using (Cyrenex.SPMigrator.Services.Contracts.PostMigration.IWebPostMigration skMigrator = MigrationBaseFactory.GetInstance<Cyrenex.SPMigrator.Services.Contracts.PostMigration.IWebPostMigration>())
                    {
                        await skMigrator.StartWebsPostMigration(SourceExplorer.SelectedResources.Select(sr => sr.Resource).ToList());
                    }
                }
                // FinishAddItems comes before the listener handle is awaited, here and in both
                // catch blocks.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationStatus = MigrationStatus.Completed;
            }
            catch (OperationCanceledException)
            {
                // A cancellation is logged as an error but recorded as Cancelled rather than
                // Failed.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartPremigrationCheckforWebs: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex, "");
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                // Runs on every outcome: the report is closed as EndSession, recent sessions are
                // asked to update, and the completion dialog uses the current ActionType.
                await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.EndSession, ControlType = SharePointSiteObject.Web });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                IsTurbo = false;
                ShowMigrationCompletionDialog(ActionType, false);
            }
        }


        /// <summary>
        /// Start PreMigrationCheck
        /// </summary>
        private async Task StartPreMigrationCheckForLists()
        {
            try
            {
                // With no selected resources the body is skipped, but the finally block still
                // saves an end-session report and shows the completion dialog.
                if (SourceExplorer.SelectedResources.Count > 0)
                {
                    // Unlike the web check, this method leaves the progress bar alone and does not
                    // set site template mappings.
                    PrepareForMigration();
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo((SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : SourceExplorer.SiteUrl + "/"), SourceExplorer.SiteName, SourceExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo((TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/"), TargetExplorer.SiteName, TargetExplorer.WebId);
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    MigrationConfig.PreCheckConfiguration = _preCheckConfiguration;
                    MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                    // Always a PreMigration report, whatever ActionType holds.
                    MigrationConfig.InitializeReport(MigrationSessionType.PreMigration);
                    await SetRootSiteUrl();
                    await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.NewSession, ControlType = SharePointSiteObject.List });
                    BlockingCollectionHandle = Task.Run(StartListening);

                    // FinishAddItems and the listener wait happen inside the using block, so the
                    // service is disposed only after the listener has finished.
                    using (Cyrenex.SPMigrator.Services.Contracts.PreMigration.ISKListPreMigrator skMigrator = MigrationBaseFactory.GetInstance<Cyrenex.SPMigrator.Services.Contracts.PreMigration.ISKListPreMigrator>())
                    {
                        await skMigrator.ListsPreMigrationCheck(SourceExplorer.SelectedResources.Select(sr => sr.Resource).ToList());
                        MigrationConfig.FinishAddItems();
                        await BlockingCollectionHandle;
                        MigrationStatus = MigrationStatus.Completed;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartPreMigrationCheckForLists: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                // This path logs through the view model's Logger rather than
                // MigrationConfig.Logger.
                Logger.LogException(ex, "");
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.EndSession, ControlType = SharePointSiteObject.List });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                // The completion dialog is always shown as a pre-migration result.
                ShowMigrationCompletionDialog(ActionType.CopyPreMigration, false);
                IsTurbo = false;
            }
        }

        /// <summary>
        /// Entry point for copying or checking content types. It proceeds only when the
        /// low-disk-space check returns true, and only when the view is not busy or the call comes
        /// from a drag from the source. Copy opens the list copy options dialog; any other action
        /// type opens the content type migration dialog and hands its result to
        /// ProceedPrePostMigration.
        /// </summary>
        public async Task CopyContentType(ActionType actionType)
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    if (!IsBusy || isDragFromSource)
                    {
                        // IsBusy is set before the awaits below, so a second call in the meantime
                        // is turned away by the guard above unless it comes from a drag.
                        IsBusy = true;
                        // The mappings are loaded into MigrationConfig before either dialog opens.
                        MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                        MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                        MigrationConfig.SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();
                        if (actionType == ActionType.Copy)
                        {
                            // Copy needs both content type explorers and no migration in progress;
                            // otherwise nothing happens and finally clears IsBusy.
                            if (SourceContentTypeExplorer != null && TargetContentTypeExplorer != null && !IsMigrationInProgress)
                            {
                                // These URLs are used without the trailing-slash step applied in
                                // the web and list checks.
                                MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceContentTypeExplorer.WebId);
                                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetContentTypeExplorer.WebId);
                                // The target site's accessible parent webs are fetched on a
                                // thread-pool task and passed to the options dialog.
                                var webUrls = await Task.Run(() => SPContentFactory(TargetConnection, TargetConnection.SiteUrl, MigrationBaseFactory).GetAccessibleParentWebs());
                                await ViewListCopyOptionsDialog(webUrls, false, false, string.Empty, TargetContentTypeExplorer.SiteUrl, TargetContentTypeExplorer.SiteUrl, string.Empty, ListCopyOptionsFor.ContentType, SourceContentTypeExplorer.SiteUrl);
                            }
                        }
                        else
                        {
                            var preCheckContentTypeDialog = new ContentTypeMigrationDialogViewModel(EventAggregator, ViewModelId, ListCopyOptionsFor.ContentType);
                            var dialogResult = await DialogManager.ShowModalPopup(preCheckContentTypeDialog, this);
                            // Only Ok continues; the dialog's Data is cast to
                            // PreCheckListCopyOptionsMessage, and any exception from the cast or
                            // the check is swallowed by the catch below.
                            if (dialogResult.Result == MetroDialogResult.Ok)
                            {
                                // IsBusy is cleared before the check starts, so the busy flag is
                                // not held for the whole session.
                                IsBusy = false;
                                await ProceedPrePostMigration((PreCheckListCopyOptionsMessage)dialogResult.Data);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // The exception is swallowed; the only effect is clearing IsBusy, which
                    // finally also does.
                    IsBusy = false;
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// ProceedPrePostMigration
        /// </summary>
        private async Task ProceedPrePostMigration(PreCheckListCopyOptionsMessage message)
        {
            // The dialog's configuration is kept in the field that StartPreMigrationCheckForWebs
            // and StartPreMigrationCheckForLists read.
            _preCheckConfiguration = message.PreCheckConfiguration;
            // The Pre-check button runs as PreCheck; the checks below know a pre-check as CopyPreMigration.
            if (ActionType == ActionType.PreCheck)
                ActionType = ActionType.CopyPreMigration;
            // Routes by which kind of object the dialog was opened for.
            switch (message.ListCopyOptionsFor)
            {
                case ListCopyOptionsFor.Web:
                    // In-memory mappings are kept, with saved ones as the fallback; if neither
                    // exists, GetSiteTemplateMappings is awaited before the check starts.
                    SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();
                    if (SiteTemplateMappings == null)
                    {
                        await GetSiteTemplateMappings();
                    }
                    // Without list content, content types and list columns are switched off too:
                    // IsListContent false sets both IsContenTypes and IsListColumns to false.
                    if (!_preCheckConfiguration.IsListContent) _preCheckConfiguration.IsContenTypes = _preCheckConfiguration.IsListColumns = false;

                    await StartPreMigrationCheckForWebs();
                    break;
                // The Pre-check and Post-check buttons open the dialog for lists and libraries as ListItem.
                case ListCopyOptionsFor.List:
                case ListCopyOptionsFor.ListItem:
                    // ActionType, already mapped from PreCheck above, chooses between the pre and
                    // post list checks.
                    if (ActionType == ActionType.CopyPreMigration)
                        await StartPreMigrationCheckForLists();
                    else
                        await StartPostMigrationCheckForLists();
                    break;
                case ListCopyOptionsFor.ContentType:
                    // Content types always get a pre-migration check here, whatever ActionType
                    // holds.
                    await StartPreMigrationForContentTypes(message.PreCheckConfiguration);
                    break;
                // Site columns take no action in this switch.
                case ListCopyOptionsFor.SiteColumn:
                    break;
            }
        }

        private async Task MigrateContentTypes()
        {
            try
            {
                // PrepareForMigration runs even with nothing selected; in that case the body is
                // skipped, but finally still saves an end-session report, refreshes the target
                // explorer and shows the completion dialog.
                PrepareForMigration();
                if (SourceContentTypeExplorer.SelectedItems.Count > 0)
                {
                    MigrationStatus = MigrationStatus.InProgress;
                    // A content type copy always runs as Copy, replacing any previous ActionType.
                    ActionType = ActionType.Copy;
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceContentTypeExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetContentTypeExplorer.WebId);
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                    MigrationConfig.SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();
                    // Copies are reported as a General session.
                    MigrationConfig.InitializeReport(MigrationSessionType.General);
                    // Here the new-session report is saved before SetRootSiteUrl, the reverse of
                    // the order in the other session methods.
                    await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.NewSession, ControlType = SharePointSiteObject.ContentTypes });
                    await SetRootSiteUrl();

                    BlockingCollectionHandle = Task.Run(StartListening);
                    using (ISKContentTypeMigrator skMigrator = MigrationBaseFactory.GetInstance<Cyrenex.SPMigrator.Services.Contracts.ISKContentTypeMigrator>())
                    {
                        // Each selected item is cast to SKContentTypeBase; an item of another type
                        // throws InvalidCastException, which the general catch records as Failed.
                        await skMigrator.StartMigrateContentTypes(SourceContentTypeExplorer.SelectedItems.Cast<SKContentTypeBase>().ToList());
                    }
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationStatus = MigrationStatus.Completed;
                    // SetMigrationStatusFromConfig runs after Completed is assigned, so any status
                    // it sets takes precedence.
                    SetMigrationStatusFromConfig();
                }
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("MigrateContentTypes: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
                // When IsCancelledByBehaviour is set, CnvrtStartedToCancel is also awaited after
                // the status becomes Cancelled.
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex, "");
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.EndSession, ControlType = SharePointSiteObject.ContentTypes });
                NotifyMigrationCompleted();
                // The target explorer is refreshed on every outcome, including failure and
                // cancellation.
                TargetContentTypeExplorer.RefreshCollection();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType.Copy, false);
                IsTurbo = false;
            }
        }

        /// <summary>
        /// Runs a pre-migration check for the selected content types using the configuration from
        /// the dialog.
        /// </summary>
        private async Task StartPreMigrationForContentTypes(PreCheckConfiguration preCheckConfiguration)
        {
            try
            {
                // ActionType is set before the in-progress test, so it changes even when the body
                // is skipped, and the finally block runs in that case as well.
                ActionType = ActionType.CopyPreMigration;
                if (!IsMigrationInProgress)
                {
                    PrepareForMigration();
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceContentTypeExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetContentTypeExplorer.WebId);
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.PreCheckConfiguration = preCheckConfiguration;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    // This is the only method here that reuses in-memory people-or-group mappings
                    // before falling back to saved ones.
                    MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                    MigrationConfig.SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();
                    MigrationConfig.InitializeReport(MigrationSessionType.PreMigration);
                    await SetRootSiteUrl();
                    await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.NewSession, ControlType = SharePointSiteObject.ContentTypes });
                    BlockingCollectionHandle = Task.Run(StartListening);

                    using (ISKSiteColumnsContentTypePreMigrator skMigrator = MigrationBaseFactory.GetInstance<Cyrenex.SPMigrator.Services.Contracts.PreMigration.ISKSiteColumnsContentTypePreMigrator>())
                    {
                        // SelectedItems is passed as it is, without the cast used by
                        // MigrateContentTypes.
                        await skMigrator.StartPreMigrationForContentTypes(SourceContentTypeExplorer.SelectedItems.ToList());
                    }
                    using (Cyrenex.SPMigrator.Services.Common.ISKMigrationHelper migrationHelper = MigrationBaseFactory.GetInstance<Cyrenex.SPMigrator.Services.Common.ISKMigrationHelper>())
                    {
                        // Adds a no-warning entry to the report after the check. The object name
                        // is the Name of the single selected item, or "ContentTypes" when zero or
                        // several are selected; two selected items, for example, give
                        // "ContentTypes".
                        migrationHelper.AddNoWarningLogForMigrationReport(MigrationConfig.CurrentSourceWeb.SiteUrl, MigrationConfig.CurrentDestinationWeb.SiteUrl, SourceContentTypeExplorer.SelectedItems.ToList().Count == 1 ? SourceContentTypeExplorer.SelectedItems.ToList()[0].Name : "ContentTypes", SharePointSiteObject.ContentTypes, ActionType.CopyPreMigration);
                    }
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationStatus = MigrationStatus.Completed;
                }
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartPreMigrationForContentTypes: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex, "");
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs() { Report = MigrationConfig.Report, SaveMode = SaveMode.EndSession, ControlType = SharePointSiteObject.ContentTypes });
                NotifyMigrationCompleted();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType.CopyPreMigration, false);
                IsTurbo = false;
            }
        }

        /// <summary>
        /// Entry point for copying site columns: opens the list copy options dialog for SiteColumn,
        /// offering the target's accessible parent webs.
        /// </summary>
        public async Task CopySiteColumn()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    // All preconditions are checked together: both site column explorers are
                    // present, no migration is in progress, and the view is either not busy or
                    // handling a drag from the source.
                    if (SourceSiteColumnExplorer != null && TargetSiteColumnExplorer != null && !IsMigrationInProgress && (!IsBusy || isDragFromSource))
                    {
                        IsBusy = true;
                        MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceSiteColumnExplorer.WebId);
                        MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetSiteColumnExplorer.WebId);
                        MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                        MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                        MigrationConfig.SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();
                        var webUrls = await Task.Run(() => SPContentFactory(TargetConnection, TargetConnection.SiteUrl, MigrationBaseFactory).GetAccessibleParentWebs());
                        await ViewListCopyOptionsDialog(webUrls, false, false, string.Empty, TargetSiteColumnExplorer.SiteUrl, TargetSiteColumnExplorer.SiteUrl, string.Empty, ListCopyOptionsFor.SiteColumn, SourceSiteColumnExplorer.SiteUrl);
                        // There is no finally block here; IsBusy is cleared on success and in the
                        // catch, which swallows any exception.
                        IsBusy = false;
                    }
                }
                catch (Exception)
                {
                    IsBusy = false;
                }
            }
        }
    }
}
