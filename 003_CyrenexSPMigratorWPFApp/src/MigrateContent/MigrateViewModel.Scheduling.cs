/*
 * Runs immediate web and list copy migrations, saves scheduled site collection, web and list
 * migrations, and opens the inventory options dialog. An immediate run fills MigrationConfig from
 * the two explorers and the template, saves a Start report, and starts StartListening on a
 * background task. It then runs the migrator and calls FinishAddItems. It awaits that listener
 * before reading the status, and a finally block saves the End report and refreshes the UI. The
 * scheduling methods stop at a warning when either connection uses SharePoint app-only
 * authentication. Otherwise they serialize MigrationConfig into a queued ScheduledItem, save it
 * through MigrationHistoryManager, and report the result in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrateViewModel : MigrationBaseScreen, IHandle<SKMigrationTemplate>, IHandle<CloseDialogMessage>, IHandle<ExportToExcelMessage>, IHandle<StartPostCheckMigrationMessage>
    {
        /// <summary>
        /// Copies the webs selected in the source explorer into the target web. If nothing is
        /// selected the try body does nothing, but the finally block still runs: it saves an End
        /// report, refreshes the target and shows the completion dialog.
        /// </summary>
        private async Task MigrateWebs()
        {
            try
            {
                // Called before the selection check, so it runs even when nothing is selected.
                PrepareForMigration();

                if (SourceExplorer.SelectedResources.Count > 0)
                {
                    // The view model's ActionType is kept as well as the config's, because the
                    // finally block passes it to ShowMigrationCompletionDialog.
                    ActionType = ActionType.CopyMigration;

                    MigrationConfig.ActionType = ActionType;
                    // Site URLs are stored with exactly one trailing slash: "/sites/a" becomes
                    // "/sites/a/", while "/sites/a/" is kept as is.
                    MigrationConfig.CurrentSourceWeb =
                        new SKWebInfo(SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : SourceExplorer.SiteUrl + "/", SourceExplorer.SiteName,
                            SourceExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb =
                        new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName,
                            TargetExplorer.WebId);

                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.SiteTemplateMappings = SiteTemplateMappings;

                    // Both the token and its source go into the config, so the migration can
                    // observe cancellation through the shared config; a cancel then reaches the
                    // OperationCanceledException handler below.
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;

                    // People or group mappings are always reloaded from saved data, while saved
                    // permission level mappings are read only when the in-memory
                    // PermisssionLevelMappings is null.
                    MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();

                    // The report is created before the Start save, so GenerateReport receives this
                    // run's report object.
                    MigrationConfig.InitializeReport(MigrationSessionType.Inventory);
                    await GenerateReport(new MigrationReportSaveEventArgs
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Start,
                        ControlType = SharePointSiteObject.Web
                    });

                    // The root site URL is set before the listener and migrator start, so both see
                    // it.
                    await SetRootSiteUrl();
                    // The listener runs on the thread pool while the migrator works. Its task is
                    // kept in BlockingCollectionHandle so the normal path and both catch blocks
                    // can await it.
                    BlockingCollectionHandle = Task.Run(() => StartListening());

                    // The migrator comes from the factory and is disposed by the using block once
                    // StartWebMigration completes or throws.
                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKWebMigrator>())
                    {
                        await skMigrator.StartWebMigration(SourceExplorer.SelectedResources.Select(r => r.Resource).ToList());
                    }

                    // FinishAddItems is called before the listener task is awaited, and the status
                    // is read only after that task finishes, so SetMigrationStatusFromConfig sees
                    // everything the listener handled.
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    SetMigrationStatusFromConfig();
                }
            }
            catch (OperationCanceledException)
            {
                // Each catch repeats FinishAddItems and the await, so a failed or cancelled run
                // also waits for the listener task before its status is set.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("MigrateWebs: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
                // CnvrtStartedToCancel runs only for a cancel where IsCancelledByBehaviour is set;
                // a plain user cancel only logs and sets Cancelled.
                if (IsCancelledByBehaviour) await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex, "");
                MigrationStatus = MigrationStatus.Faulted;
            }
            finally
            {
                // The End report is saved on every outcome: success, cancel, fault, or an empty
                // selection.
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.End,
                    ControlType = SharePointSiteObject.Web
                });

                // When the copy is made as a subsite and a target parent is open,
                // SearchedForChildren is reset so DrillDown reloads that parent's children, and
                // the config's token is set from CancelSource again before it. In every other case
                // the whole target collection is refreshed.
                if (MigrationConfig.Template.ListCopyOption.IsCopyAsSubsite && TargetExplorer.ActiveParent != null)
                {
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    TargetExplorer.ActiveParent.SearchedForChildren = false;
                    await TargetExplorer.DrillDown(TargetExplorer.ActiveParent);
                }
                else TargetExplorer.RefreshCollection();
                NotifyMigrationCompleted();
                // Recent sessions are told to update on a background thread, and turbo mode is
                // switched off after every run.
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType, true);
                IsTurbo = false;
            }
        }

        /// <summary>
        /// Copies the selected lists to the target web and follows the same steps as MigrateWebs,
        /// with these differences. The source list is taken before the config is filled, and
        /// SiteTemplateMappings is not set. The report uses the List control type. The finally
        /// block always calls RefreshCollection, after NotifyMigrationCompleted rather than before
        /// it.
        /// </summary>
        private async Task MigrateLists()
        {
            try
            {
                PrepareForMigration();
                if (SourceExplorer.SelectedResources.Count > 0)
                {
                    // The selected resources are collected once into a list, which is then passed
                    // to StartListMigration.
                    var sourceList = SourceExplorer.SelectedResources.Select(r => r.Resource).ToList();

                    // The chained assignment sets the view model's ActionType and the config's to
                    // the same value.
                    MigrationConfig.ActionType = ActionType = ActionType.CopyMigration;
                    MigrationConfig.CurrentSourceWeb =
                        new SKWebInfo(SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : SourceExplorer.SiteUrl + "/", SourceExplorer.SiteName,
                            SourceExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb =
                        new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName,
                            TargetExplorer.WebId);
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();

                    MigrationConfig.InitializeReport(MigrationSessionType.Inventory);
                    await GenerateReport(new MigrationReportSaveEventArgs
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Start,
                        ControlType = SharePointSiteObject.List
                    });

                    await SetRootSiteUrl();
                    // As in MigrateWebs, the listener must be started before StartListMigration.
                    BlockingCollectionHandle = Task.Run(() => StartListening());

                    using (var sKListMigrator = MigrationBaseFactory.GetInstance<ISKListMigrator>())
                    {
                        // The list migrator is disposed when this call returns or throws.
                        await sKListMigrator.StartListMigration(sourceList);
                    }

                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    SetMigrationStatusFromConfig();
                }
            }
            catch (OperationCanceledException)
            {
                // The listener task is completed and awaited on the cancel path too, before the
                // status changes to Cancelled.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("MigrateLists: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
                if (IsCancelledByBehaviour) await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                // On any other exception the listener is awaited first, then the error is logged
                // and the status set to Faulted.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex, "");
                MigrationStatus = MigrationStatus.Faulted;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.End,
                    ControlType = SharePointSiteObject.List
                });
                // Notification happens before the target refresh here; the web flow does the
                // opposite.
                NotifyMigrationCompleted();
                TargetExplorer.RefreshCollection();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType, true);
                IsTurbo = false;
            }
        }

        /// <summary>
        /// Saves a site collection migration as a queued scheduled job instead of running it. The
        /// name, dates, interval and parent are all read from
        /// _siteCopyOptionsDialog.ScheduleJobConfiguration, so that dialog field must already hold
        /// the user's choices.
        /// </summary>
        private async Task ScheduleSiteCollectionMigration()
        {
            var isScheduled = true;
            // App-only authentication on either side blocks scheduling. Only a warning is shown:
            // nothing is saved, and no UpdateScheduledMigrationsMessage is published.
            if (TargetConnection.AuthenticationType == AuthenticationType.SharePointAppOnly ||
                SourceConnection.AuthenticationType == AuthenticationType.SharePointAppOnly)
            {
                var messageDialog = new ConfirmDialogViewModel(Constant.Warning, Constant.ScheduleWarningMsg + " in source/destination", Constant.Ok,
                    DialogButtons.Ok, 80);
                await DialogManager.ShowModalPopup(messageDialog, this);
            }
            else
            {
                try
                {
                    IsBusy = true;
                    // This method and the web one wait 2 ms after setting IsBusy; the list method
                    // waits 200 ms.
                    await Task.Delay(2);
                    // IsTurbo is copied into the config because the config is what gets serialized
                    // for the job.
                    MigrationConfig.IsTurbo = IsTurbo;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : SourceExplorer.SiteUrl + "/",
                        SourceExplorer.SiteName, SourceExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb =
                        new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName,
                            TargetExplorer.WebId);
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.SiteTemplateMappings = SiteTemplateMappings;
                    MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();

                    await SetRootSiteUrl();

                    // MigrationConfig is turned into JSON at this point, so any later change to
                    // the live config does not affect the saved job.
                    var scheduledItem = new ScheduledItem
                    {
                        Name = _siteCopyOptionsDialog.ScheduleJobConfiguration.ScheduleName,
                        ScheduledDate = _siteCopyOptionsDialog.ScheduleJobConfiguration.ScheduledDate,
                        CreatedOn = DateTime.Now,
                        MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                        SharePointObect = SharePointSiteObject.Site,
                        MigrationModule = MigrationModule.Migration,
                        MigrationStatus = ScheduledMigrationStatus.Queued,
                        ParentId = _siteCopyOptionsDialog.ScheduleJobConfiguration.ScheduleParent?.Id ?? 0,
                        ParentName = _siteCopyOptionsDialog.ScheduleJobConfiguration.ScheduleParent != null
                            ? _siteCopyOptionsDialog.ScheduleJobConfiguration.ScheduleParent.Title
                            : string.Empty,
                        SelectedSourceItems =
                            JsonConvert.SerializeObject(SourceExplorer.SelectedResources.Select(r => r.Resource?.SiteUrl).ToList()),
                        ScheduleInterval = _siteCopyOptionsDialog.ScheduleJobConfiguration.SelectedInterval,
                        ScheduleConfig = _siteCopyOptionsDialog.ScheduleJobConfiguration.ScheduleConfig,
                        StartsFrom = _siteCopyOptionsDialog.ScheduleJobConfiguration.StartFrom,
                        EndsOn = _siteCopyOptionsDialog.ScheduleJobConfiguration.EndsOn,
                        AditionalInfo = JsonConvert.SerializeObject(new List<string>()
                            {TargetExplorer.ActiveParent.Resource.SiteUrl, SourceExplorer.ActiveParent == null ? SourceExplorer.SelectedResource?.Resource?.SiteUrl : SourceExplorer.ActiveParent.Resource.SiteUrl, _siteCopyOptionsDialog.CanProceedCopyForMysites.ToString()
                            })
                    };
                    // Any exception from building or saving the item is caught below and turns the
                    // result dialog into an error.
                    await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                }
                catch (Exception ex)
                {
                    // Clearing the flag makes the finally block skip the update message and choose
                    // the failure title and text.
                    isScheduled = false;
                    MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    IsBusy = false;
                    // Only a successful save publishes UpdateScheduledMigrationsMessage; the
                    // result dialog is shown either way.
                    if (isScheduled) EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage());
                    var messageDialog = new ConfirmDialogViewModel(isScheduled ? Constant.Info : Constant.Error,
                        isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage, Constant.Ok, DialogButtons.Ok, 80);
                    await DialogManager.ShowModalPopup(messageDialog, this);
                }
            }
        }

        /// <summary>
        /// Schedules a web migration built the same way as the site collection job. It takes the
        /// name, date, parent and schedule settings from the options result message, and ParentId
        /// and ParentName come straight from that message. SharePointObect is Web, and no
        /// AditionalInfo is written.
        /// </summary>
        private async Task ScheduleWebMigration(ListCopyOptionsResultMessage message)
        {
            var isScheduled = true;
            // With app-only authentication on either connection, this method only shows the
            // warning and saves nothing.
            if (TargetConnection.AuthenticationType == AuthenticationType.SharePointAppOnly ||
                SourceConnection.AuthenticationType == AuthenticationType.SharePointAppOnly)
            {
                var messageDialog = new ConfirmDialogViewModel(Constant.Warning, Constant.ScheduleWarningMsg + " in source/destination", Constant.Ok,
                    DialogButtons.Ok, 80);
                await DialogManager.ShowModalPopup(messageDialog, this);
            }
            else
            {
                try
                {
                    IsBusy = true;
                    await Task.Delay(2);
                    MigrationConfig.IsTurbo = IsTurbo;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : SourceExplorer.SiteUrl + "/",
                        SourceExplorer.SiteName, SourceExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb =
                        new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName,
                            TargetExplorer.WebId);
                    MigrationConfig.Template = MigrationTemplate;
                    // SiteTemplateMappings is included here as for site collections; the list
                    // scheduler leaves it out.
                    MigrationConfig.SiteTemplateMappings = SiteTemplateMappings;
                    MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();

                    await SetRootSiteUrl();

                    var scheduledItem = new ScheduledItem
                    {
                        Name = message.ScheduleName,
                        ScheduledDate = message.ScheduledDate,
                        CreatedOn = DateTime.Now,
                        MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                        SharePointObect = SharePointSiteObject.Web,
                        MigrationModule = MigrationModule.Migration,
                        MigrationStatus = ScheduledMigrationStatus.Queued,
                        ParentId = message.ScheduledParent,
                        ParentName = message.ParentName,
                        SelectedSourceItems =
                            JsonConvert.SerializeObject(SourceExplorer.SelectedResources.Select(r => r.Resource?.SiteUrl).ToList()),
                        ScheduleInterval = message.ScheduleJobConfiguration.SelectedInterval,
                        ScheduleConfig = message.ScheduleJobConfiguration.ScheduleConfig,
                        StartsFrom = message.ScheduleJobConfiguration.StartFrom,
                        EndsOn = message.ScheduleJobConfiguration.EndsOn
                    };
                    // The save is awaited inside the try, so a storage failure produces the
                    // failure dialog instead of escaping.
                    await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                }
                catch (Exception ex)
                {
                    isScheduled = false;
                    MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    IsBusy = false;
                    // The message is published only when the save succeeded, and IsTurbo is left
                    // unchanged here, unlike in the list scheduler.
                    if (isScheduled) EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage());
                    var messageDialog = new ConfirmDialogViewModel(isScheduled ? Constant.Info : Constant.Error,
                        isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage, Constant.Ok, DialogButtons.Ok, 80);
                    await DialogManager.ShowModalPopup(messageDialog, this);
                }
            }
        }
        /// <summary>
        /// Schedules a list migration from the options result message. It differs from the web
        /// scheduler in three ways: SelectedSourceItems holds each selected resource's ID instead
        /// of its SiteUrl, SiteTemplateMappings is not set, and turbo mode is reset afterwards.
        /// </summary>
        private async Task ScheduleListMigration(ListCopyOptionsResultMessage message)
        {
            var isScheduled = true;
            // Scheduling is refused and nothing is saved when either side uses SharePoint app-only
            // authentication.
            if (TargetConnection.AuthenticationType == AuthenticationType.SharePointAppOnly ||
                SourceConnection.AuthenticationType == AuthenticationType.SharePointAppOnly)
            {
                var messageDialog = new ConfirmDialogViewModel(Constant.Warning, Constant.ScheduleWarningMsg + " in source/destination", Constant.Ok,
                    DialogButtons.Ok, 80);
                await DialogManager.ShowModalPopup(messageDialog, this);
            }
            else
            {
                try
                {
                    IsBusy = true;
                    // This delay is 200 ms, against 2 ms in the site collection and web
                    // schedulers.
                    await Task.Delay(200);
                    MigrationConfig.IsTurbo = IsTurbo;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.SiteUrl.EndsWith("/") ? SourceExplorer.SiteUrl : SourceExplorer.SiteUrl + "/",
                        SourceExplorer.SiteName, SourceExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb =
                        new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName,
                            TargetExplorer.WebId);
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();

                    await SetRootSiteUrl();

                    // The serialized ID list can contain null entries for selected items whose
                    // Resource is null.
                    var scheduledItem = new ScheduledItem
                    {
                        Name = message.ScheduleName,
                        ScheduledDate = message.ScheduledDate,
                        CreatedOn = DateTime.Now,
                        MigrationConfig = JsonConvert.SerializeObject(MigrationConfig),
                        SharePointObect = SharePointSiteObject.List,
                        MigrationModule = MigrationModule.Migration,
                        MigrationStatus = ScheduledMigrationStatus.Queued,
                        SelectedSourceItems =
                            JsonConvert.SerializeObject(SourceExplorer.SelectedResources.Select(r => r.Resource?.ID).ToList()),
                        ParentId = message.ScheduledParent,
                        ParentName = message.ParentName,
                        ScheduleInterval = message.ScheduleJobConfiguration.SelectedInterval,
                        ScheduleConfig = message.ScheduleJobConfiguration.ScheduleConfig,
                        StartsFrom = message.ScheduleJobConfiguration.StartFrom,
                        EndsOn = message.ScheduleJobConfiguration.EndsOn
                    };
                    // Once saved, the item is stored as Queued with the schedule interval, config,
                    // start and end taken from the message.
                    await MigrationHistoryManager.SaveScheduledItemAsync(scheduledItem);
                }
                catch (Exception ex)
                {
                    isScheduled = false;
                    MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    // The chained assignment clears both flags whether or not the save succeeded.
                    IsBusy = IsTurbo = false;
                    if (isScheduled) EventAggregator.PublishOnBackgroundThread(new UpdateScheduledMigrationsMessage());
                    var messageDialog = new ConfirmDialogViewModel(isScheduled ? Constant.Info : Constant.Error,
                        isScheduled ? SKConstant.MigrationScheduledMessage : SKConstant.MigrationScheduleFailedMessage, Constant.Ok, DialogButtons.Ok, 80);
                    await DialogManager.ShowModalPopup(messageDialog, this);
                }
            }
        }

        /// <summary>
        /// Opens the inventory options dialog and, on Ok, starts preparing an inventory. It is
        /// async void, so callers cannot await it. Nothing happens if the low disk space check
        /// returns false.
        /// </summary>
        public async void ViewInventoryOptions()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {

                try
                {
                    IsBusy = true;
                    // All returns true for an empty selection, so with nothing selected the dialog
                    // is still told this is a list or library inventory. One selected web among
                    // lists makes the flag false.
                    var isListOrLibraryInventory = SourceExplorer.SelectedResources.All(s => s.Resource.NodeType == SharePointSiteObject.List || s.Resource.NodeType == SharePointSiteObject.Library);
                    var inventoryOptionsDialog = new InventoryOptionsDialogViewModel(EventAggregator, ViewModelId, MigrationModule.Migration,
                        MigrationConfig, TargetConnection, isListOrLibraryInventory);
                    var dialogResult = await DialogManager.ShowModalPopup(inventoryOptionsDialog, this);
                    // Busy is cleared as soon as the dialog closes, whatever its result, and
                    // before the inventory preparation starts.
                    IsBusy = false;
                    if (dialogResult.Result == MetroDialogResult.Ok)
                    {
                        // On Ok the dialog's Data is cast to StartInventoryMessage, and only its
                        // ImportCopyOptionsMessage is passed on.
                        var message = (StartInventoryMessage)dialogResult.Data;
                        await StartPreparingInventory(message.ImportCopyOptionsMessage);
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the dialog or from StartPreparingInventory are logged and the
                    // busy state is reset; nothing is shown to the user.
                    IsBusy = false;
                    MigrationConfig.Logger.LogException(ex, "");
                }
            }
        }
    }
}
