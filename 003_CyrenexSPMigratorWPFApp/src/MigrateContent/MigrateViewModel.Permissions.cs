/*
 * Runs user/group pre-checks, permission migrations and permission pre-checks from the migration
 * screen, and builds the list-copy option dialogs that lead into other migration paths. Each run
 * follows one sequence: fill MigrationConfig from the connections and explorers, create the
 * report, start StartListening on a background task kept in BlockingCollectionHandle, run a
 * migrator obtained from MigrationBaseFactory, then call FinishAddItems and await that task before
 * setting MigrationStatus. The cancel and error paths repeat the FinishAddItems/await pair before
 * logging. Every finally block saves the report, notifies completion, refreshes the target
 * explorer, publishes UpdateRecentSessions and shows the completion dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Requests;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.Helper;
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Extensions;
using System.Threading;
using System.Text.RegularExpressions;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.WPF.App.PreCheckDialogs.ListCopyOptionsDialog;
using MetroDialogResult = Cyrenex.SPMigrator.WPF.App.MetroDialogManager.MetroDialogResult;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrateViewModel : MigrationBaseScreen, IHandle<SKMigrationTemplate>
    {
        /// <summary>
        /// Pre-checks the users or groups selected in SourceGroupExplorer against the target. With
        /// no selection the try body is skipped, but the finally block still saves the report,
        /// refreshes the target explorer and shows the completion dialog.
        /// </summary>
        public async Task StartPreMigrationCheckForGrouops()
        {
            try
            {
                if (SourceGroupExplorer.SelectedItems.Count > 0)
                {
                    // PrepareForMigration runs before MigrationConfig is filled, so the values
                    // assigned below are the ones the migrator sees.
                    PrepareForMigration();
                    MigrationConfig.ActionType = ActionType;
                    // Source and destination webs pair each connection's site URL and name with
                    // the WebId of the matching explorer, not of the other explorer.
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceGroupExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetGroupExplorer.WebId);
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    // Mappings already held by the view model take precedence; the saved mappings
                    // are loaded only when the property is null.
                    MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                    MigrationConfig.SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();
                    // The report is initialised here with the UserOrGroupTool session type, so
                    // MigrationConfig.Report exists before the Create save below.
                    MigrationConfig.InitializeReport(MigrationSessionType.UserOrGroupTool);
                    await SetRootSiteUrl();
                    // The first save uses SaveMode.Create; the finally block later writes the same
                    // report with SaveMode.Save.
                    await GenerateReport(new MigrationReportSaveEventArgs()
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Create,
                        ControlType = SharePointSiteObject.Group
                    });
                    // The listener starts only after the report is created, and its task is kept
                    // so every exit path can await it once FinishAddItems has been called.
                    BlockingCollectionHandle = Task.Run(StartListening);
                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKUserOrGroupPreMigrator>())
                    {
                        // Users are checked only when both explorers are drilled down, for example
                        // into a group's members; if either one is not, the selection is treated
                        // as groups.
                        if (TargetGroupExplorer.IsDrillDown && SourceGroupExplorer.IsDrillDown)
                            await skMigrator.StartPreMigrationForUsers(SourceGroupExplorer.SelectedItems.Cast<SKPeopleOrGroupInfo>().ToList());
                        else
                            await skMigrator.StartPreMigrationForGroups(SourceGroupExplorer.SelectedItems.Cast<SKPeopleOrGroupInfo>().ToList());
                    }
                    using (var migrationHelper = MigrationBaseFactory.GetInstance<ISKMigrationHelper>())
                    {
                        // The report label is the LoginName when exactly one item is selected;
                        // with two or more selected the literal "Groups" is used.
                        migrationHelper.AddNoWarningLogForMigrationReport(MigrationConfig.CurrentSourceWeb.SiteUrl, MigrationConfig.CurrentDestinationWeb.SiteUrl, SourceGroupExplorer.SelectedItems.Cast<SKPeopleOrGroupInfo>().ToList().Count() == 1 ? SourceGroupExplorer.SelectedItems.Cast<SKPeopleOrGroupInfo>().ToList()[0].LoginName : "Groups", SharePointSiteObject.Group, ActionType.PreCheck);
                    }
                    // FinishAddItems comes before awaiting the listener task, and the same order
                    // is kept in both catch blocks.
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    // Completed is set only after the listener task has finished.
                    MigrationStatus = MigrationStatus.Completed;
                }
            }
            catch (OperationCanceledException)
            {
                // On cancellation the listener is still ended and awaited, so the report saved in
                // finally is written after it has finished.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartPreMigrationCheckForGroups: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                // Runs whatever the outcome, writing the report in Save mode after the status has
                // been set.
                await GenerateReport(new MigrationReportSaveEventArgs()
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.Save,
                    ControlType = SharePointSiteObject.Group
                });
                NotifyMigrationCompleted();
                TargetGroupExplorer.RefreshCollection();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType.PreCheck);
                // Turbo mode is reset after every run so it does not carry into the next one.
                IsTurbo = false;
            }
        }

        /// <summary>
        /// Entry point for copying permissions. It does nothing when the low-disk check returns
        /// false. IsAlreadyOpnedPopup blocks a second call while the options dialog is open, and
        /// any exception is logged rather than rethrown.
        /// </summary>
        public async Task CopyPermissions()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    if (IsAlreadyOpnedPopup == false)
                    {
                        IsAlreadyOpnedPopup = true;
                        // Both permission explorers must exist and no migration may be in progress
                        // before the copy-options dialog is shown.
                        if (SourcePermissionExplorer != null && TargetPermissionExplorer != null && !IsMigrationInProgress)
                        {
                            // Only an Ok result from the permission copy-options dialog starts
                            // MigratePermissions; any other result ends the call.
                            if (await ViewSiteObjectCopyOptionDialog(SharePointSiteObject.Permission) == MetroDialogResult.Ok)
                            {
                                await MigratePermissions();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    // Cleared in finally, so an exception in the dialog or the migration does not
                    // leave later clicks blocked.
                    IsAlreadyOpnedPopup = false;
                }
            }
        }


        /// <summary>
        /// Migrates the permissions selected in SourcePermissionExplorer. Unlike the pre-check
        /// methods, it sets ActionType to Migration itself, loads only people-or-group mappings,
        /// and takes its final status from the config instead of fixing it at Completed.
        /// </summary>
        public async Task MigratePermissions()
        {
            try
            {
                if (SourcePermissionExplorer.SelectedItems.Count > 0)
                {
                    // IsBusy is cleared before the migration starts.
                    IsBusy = false;
                    PrepareForMigration();
                    ActionType = ActionType.Migration;
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourcePermissionExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetPermissionExplorer.WebId);
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                    // The session type here is SitePermission, whereas both pre-checks use
                    // UserOrGroupTool.
                    MigrationConfig.InitializeReport(MigrationSessionType.SitePermission);
                    await GenerateReport(new MigrationReportSaveEventArgs()
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Create,
                        ControlType = SharePointSiteObject.Permission
                    });
                    // Here the report is created before SetRootSiteUrl runs, the reverse of the
                    // order used by the two pre-check methods.
                    await SetRootSiteUrl();
                    BlockingCollectionHandle = Task.Run(StartListening);
                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKPermissionMigrator>())
                    {
                        await skMigrator.StartMigratePermissions(SourcePermissionExplorer.SelectedItems.Cast<SKPermission>().ToList());
                    }
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    // The final status comes from SetMigrationStatusFromConfig, based on what the
                    // migration recorded, rather than being set to Completed.
                    SetMigrationStatusFromConfig();
                }
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("MigratePermissions: Opeartion Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
                // When the cancellation came through IsCancelledByBehaviour, CnvrtStartedToCancel
                // is awaited after the status is set to Cancelled.
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs()
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.Save,
                    ControlType = SharePointSiteObject.Permission
                });
                NotifyMigrationCompleted();
                // The target explorer is refreshed so that copied permissions show up there.
                TargetPermissionExplorer.RefreshCollection();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType.Migration);
                IsTurbo = false;
            }
        }

        /// <summary>
        /// Pre-checks the permission levels of the selected permissions. PrepareForMigration and
        /// ActionType.PreCheck are applied before the selection and popup-flag test, so they take
        /// effect even when that test fails and the finally block still runs.
        /// </summary>
        public async Task PreCheckCopyPermissions()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    PrepareForMigration();
                    ActionType = ActionType.PreCheck;

                    // The re-entry flag is tested together with the selection count, so a call
                    // made while a pre-check is already running skips the work but still reaches
                    // finally.
                    if (SourcePermissionExplorer.SelectedItems.Count > 0 && IsAlreadyOpnedPopup == false)
                    {
                        IsAlreadyOpnedPopup = true;
                        MigrationConfig.ActionType = ActionType;
                        MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourcePermissionExplorer.WebId);
                        MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetPermissionExplorer.WebId);
                        MigrationConfig.Template = MigrationTemplate;
                        MigrationConfig.CancellationToken = CancelSource.Token;
                        MigrationConfig.cts = CancelSource;
                        MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                        // Unlike MigratePermissions, this path also supplies permission-level
                        // mappings, which the permission-level check uses.
                        MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                        MigrationConfig.InitializeReport(MigrationSessionType.UserOrGroupTool);
                        await SetRootSiteUrl();
                        await GenerateReport(new MigrationReportSaveEventArgs()
                        {
                            Report = MigrationConfig.Report,
                            SaveMode = SaveMode.Create,
                            ControlType = SharePointSiteObject.Permission
                        });

                        BlockingCollectionHandle = Task.Run(StartListening);
                        using (var skMigrator = MigrationBaseFactory.GetInstance<ISKPermissionPreMigrator>())
                        {
                            // Only StartPermissionLevelsPreMigrationCheck is called here; no
                            // content is copied.
                            await skMigrator.StartPermissionLevelsPreMigrationCheck(SourcePermissionExplorer.SelectedItems.Cast<SKPermission>().ToList());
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
                    MigrationConfig.Logger.LogError("PreCheckCopyPermissions: Operation Cancelled by User");
                    MigrationStatus = MigrationStatus.Cancelled;
                }
                catch (Exception ex)
                {
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogException(ex);
                    MigrationStatus = MigrationStatus.Failed;
                }
                finally
                {
                    // Cleared first in finally, before the awaited report save, so the flag is
                    // reset even if a later step throws.
                    IsAlreadyOpnedPopup = false;
                    await GenerateReport(new MigrationReportSaveEventArgs()
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Save,
                        ControlType = SharePointSiteObject.Permission
                    });
                    NotifyMigrationCompleted();
                    TargetPermissionExplorer.RefreshCollection();
                    EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                    ShowMigrationCompletionDialog(ActionType.PreCheck);
                    IsTurbo = false;
                }
            }
        }

        /// <summary>
        /// Builds the pre-check variant of the list-copy options dialog and, on Ok, passes its
        /// PreCheckListCopyOptionsMessage to ProceedPrePostMigration. When IsAutoPostMigration is
        /// set, the check options and single-item fields come from MigrationTemplate.ListCopyOption
        /// rather than from the arguments or the explorer selection.
        /// </summary>
        private async Task ViewListCopyOptionsDialogForPrecheck(
          List<String> parentWebUrls = null,
          Boolean isWeb = false,
          Boolean isMuilti = false,
          String srcWebUrlName = null,
          String destWebTitle = null,
          String destSiteUrl = null,
          String listTitle = null,
          ListCopyOptionsFor listCopyOptionsFor = ListCopyOptionsFor.List)
        {
            // IsBusy is set before the dialog is built and cleared on the Ok branch before the
            // follow-up work runs.
            IsBusy = true;

            var preCheckListCopyOptionsDialog = new ListCopyOptionsDialogViewModel(EventAggregator, listCopyOptionsFor, ViewModelId, ActionType)
            {
                IsWeb = isWeb,
                IsListCopy = true,
                ParentWebUrls = parentWebUrls
            };
            // In auto post-migration the pre-check options copy the template's list-copy choices,
            // for example CanCopyViews becomes IsViewsEnabled and IsActivateFeature becomes
            // CheckWebFeatures.
            if (IsAutoPostMigration)
            {
                preCheckListCopyOptionsDialog.PreCheckConfiguration.IsListContent = MigrationTemplate.ListCopyOption.IsListContent;
                preCheckListCopyOptionsDialog.PreCheckConfiguration.IsViewsEnabled = MigrationTemplate.ListCopyOption.CanCopyViews;
                preCheckListCopyOptionsDialog.PreCheckConfiguration.IsUniquePermissions = MigrationTemplate.ListCopyOption.IsCustomPermissions;
                preCheckListCopyOptionsDialog.PreCheckConfiguration.IsWorkflow = MigrationTemplate.ListCopyOption.IsWorkflow;
                preCheckListCopyOptionsDialog.PreCheckConfiguration.IsSubsites = MigrationTemplate.ListCopyOption.IsSubsites;
                preCheckListCopyOptionsDialog.PreCheckConfiguration.CheckWebFeatures = MigrationTemplate.ListCopyOption.IsActivateFeature;
            }
            // Header choice: web and multi sets IsMultipleWeb and hides both headers; web only
            // shows the web header; multi only hides both; neither shows the list header and fills
            // ListUrl. With bool operands, & gives the same result as &&.
            if (isWeb & isMuilti)
            {
                preCheckListCopyOptionsDialog.IsMultipleWeb = true;
                preCheckListCopyOptionsDialog.WebHeaderVisibillity = Visibility.Collapsed;
                preCheckListCopyOptionsDialog.ListHeaderVisibility = Visibility.Collapsed;
            }
            else if (isWeb)
            {
                preCheckListCopyOptionsDialog.WebHeaderVisibillity = Visibility.Visible;
                preCheckListCopyOptionsDialog.ListHeaderVisibility = Visibility.Collapsed;
            }
            else if (isMuilti)
            {
                preCheckListCopyOptionsDialog.WebHeaderVisibillity = Visibility.Collapsed;
                preCheckListCopyOptionsDialog.ListHeaderVisibility = Visibility.Collapsed;
            }
            else
            {
                preCheckListCopyOptionsDialog.WebHeaderVisibillity = Visibility.Collapsed;
                preCheckListCopyOptionsDialog.ListHeaderVisibility = Visibility.Visible;
                // The list URL comes from the explorer's selected resource normally, and from the
                // template when IsAutoPostMigration is set.
                preCheckListCopyOptionsDialog.PreCheckConfiguration.ListUrl = !IsAutoPostMigration ? SourceExplorer.SelectedResource.Resource.Url : MigrationTemplate?.ListCopyOption.ListUrl;
            }

            if (!isMuilti)
            {
                // Single-item mode fills the source web, destination title and list title from the
                // arguments or, in auto post-migration, from the template.
                preCheckListCopyOptionsDialog.PreCheckConfiguration.SourceWebUrlName = !IsAutoPostMigration ? srcWebUrlName : MigrationTemplate?.ListCopyOption.SourceWebUrlName;
                // An empty or null destSiteUrl gives an empty CustomLocationUrl; otherwise
                // SKHelper.GetAbsoultePathFromUrl converts it with URL decoding.
                preCheckListCopyOptionsDialog.PreCheckConfiguration.CustomLocationUrl = !String.IsNullOrEmpty(destSiteUrl) ? SKHelper.GetAbsoultePathFromUrl(destSiteUrl, DecodeType.DecodeUrl) : String.Empty;
                preCheckListCopyOptionsDialog.PreCheckConfiguration.DestinationWebTitle = !IsAutoPostMigration ? destWebTitle : MigrationTemplate?.ListCopyOption.DestinationWebTitle;
                preCheckListCopyOptionsDialog.PreCheckConfiguration.ListTitle = !IsAutoPostMigration ? listTitle : MigrationTemplate?.ListCopyOption.Title;
            }
            else
            {
                // In multi mode only the custom location is set; per-item titles and web names are
                // left unset.
                preCheckListCopyOptionsDialog.IsMultipleList = true;
                preCheckListCopyOptionsDialog.PreCheckConfiguration.CustomLocationUrl = !String.IsNullOrEmpty(destSiteUrl) ? SKHelper.GetAbsoultePathFromUrl(destSiteUrl, DecodeType.DecodeUrl) : String.Empty;
            }

            var dialogResult = await DialogManager.ShowModalPopup(preCheckListCopyOptionsDialog, this);
            if (dialogResult.Result == MetroDialogResult.Ok)
            {
                IsBusy = false;
                // The dialog's Data is cast to PreCheckListCopyOptionsMessage, so the Ok result
                // must carry that type.
                await ProceedPrePostMigration((PreCheckListCopyOptionsMessage)dialogResult.Data);
            }
        }
        /// <summary>
        /// Builds the migration list-copy options dialog for lists, resources, content types,
        /// columns or workflows. It copies the matching explorer selection into the dialog, sets
        /// the headers and the single-list fields, and on Ok passes the
        /// ListCopyOptionsResultMessage to CheckAndProceedToMigration. The dialog receives a
        /// content factory built for siteUrl on the source connection.
        /// </summary>
        private async Task ViewListCopyOptionsDialog(
            List<String> parentWebUrls = null, 
            Boolean isWeb = false,
            Boolean isMuilti = false,
            String srcWebUrlName = null,
            String destWebTitle = null,
            String destSiteUrl = null,
            String listTitle = null,
            ListCopyOptionsFor listCopyOptionsFor = ListCopyOptionsFor.List,
            String siteUrl = null)
        {            
            IsBusy = true;
            var ListCopyOptionsDialog = new ListCopyOptionDialogViewModel(MigrationBaseFactory, EventAggregator, SPContentFactory(SourceConnection, siteUrl, MigrationBaseFactory), listCopyOptionsFor, ViewModelId, MigrationConfig, ActionType);

            // For the three resource kinds, the underlying Resource objects of every selected
            // resource are handed over and AdvanceOptions is called; the other kinds copy the
            // selection of their own explorer instead.
            if (listCopyOptionsFor == ListCopyOptionsFor.Resource || listCopyOptionsFor == ListCopyOptionsFor.Resources || listCopyOptionsFor == ListCopyOptionsFor.ResourceFromList)
            {
                ListCopyOptionsDialog.SourceObjects = SourceExplorer.SelectedResources.Select(s => s.Resource).ToList();
                ListCopyOptionsDialog.AdvanceOptions();
            }
            else if (listCopyOptionsFor == ListCopyOptionsFor.ContentType)
            {

                ListCopyOptionsDialog.SelectedContentTypes = SourceContentTypeExplorer.SelectedItems.ToList();
            }
            else if (listCopyOptionsFor == ListCopyOptionsFor.Column)
            {
                ListCopyOptionsDialog.SelectedSiteColumns = SourceSiteColumnExplorer.SelectedItems.ToList();
            }
            else if (listCopyOptionsFor == ListCopyOptionsFor.Workflow)
            {
                ListCopyOptionsDialog.SelectedWorkFlows = SourceWorkflowExplorer.SelectedItems.ToList();
            }

            // Same header choice as the pre-check dialog, except that in the neither case tab
            // index 1 or 2 also hides the list header.
            if (isWeb & isMuilti)
            {
                ListCopyOptionsDialog.IsMultipleWeb = true;
                ListCopyOptionsDialog.WebHeaderVisibillity = Visibility.Collapsed;
                ListCopyOptionsDialog.ListHeaderVisibility = Visibility.Collapsed;
            }
            else if (isWeb)
            {
                ListCopyOptionsDialog.WebHeaderVisibillity = Visibility.Visible;
                ListCopyOptionsDialog.ListHeaderVisibility = Visibility.Collapsed;
            }
            else if (isMuilti)
            {
                ListCopyOptionsDialog.WebHeaderVisibillity = Visibility.Collapsed;
                ListCopyOptionsDialog.ListHeaderVisibility = Visibility.Collapsed;
            }
            else
            {
                ListCopyOptionsDialog.WebHeaderVisibillity = Visibility.Collapsed;
                // On tab 1 or 2 the list header is hidden and ListUrl is left unset; on any other
                // tab the header shows and ListUrl comes from the selected resource.
                if (SelectedTabIndex == 1 || SelectedTabIndex == 2)
                {
                    ListCopyOptionsDialog.ListHeaderVisibility = Visibility.Collapsed;
                }
                else
                {
                    ListCopyOptionsDialog.ListHeaderVisibility = Visibility.Visible;
                    ListCopyOptionsDialog.ListCopyOption.ListUrl = SourceExplorer.SelectedResource.Resource.Url;

                }
            }

            if (!isMuilti)
            {
                ListCopyOptionsDialog.ListCopyOption.Title = listTitle;
                ListCopyOptionsDialog.ListCopyOption.DestinationWebTitle = destWebTitle;
                // SourceWebUrlName is set to null only when tab 0 is active, the selected node is
                // a Site and IsConnectionIsSiteCollection holds; otherwise srcWebUrlName is used
                // as given.
                ListCopyOptionsDialog.ListCopyOption.SourceWebUrlName =
                    (SelectedTabIndex == 0 && SourceExplorer.SelectedResource.Resource.NodeType == SharePointSiteObject.Site && IsConnectionIsSiteCollection()) ? null : srcWebUrlName;
                // IsSingleList marks the non-multi case, whereas multi mode sets IsMultipleList on
                // the dialog instead.
                ListCopyOptionsDialog.ListCopyOption.IsSingleList = true;
            }
            else
            {
                ListCopyOptionsDialog.IsMultipleList = true;
            }

            // The site-content tab is shown and enabled only for the three resource kinds.
            if (listCopyOptionsFor == ListCopyOptionsFor.Resource || listCopyOptionsFor == ListCopyOptionsFor.Resources || listCopyOptionsFor == ListCopyOptionsFor.ResourceFromList)
            {
                ListCopyOptionsDialog.IsSiteContentTab = Visibility.Visible;
                ListCopyOptionsDialog.IsSiteContent = true;
            }
            // The turbo button needs both an Azure connection and a target whose environment is
            // SharePoint.
            ListCopyOptionsDialog.ShowTurboButton = HasAzureConection && TargetConnection.Environment == SharePointEnvironment.SharePoint;
            ListCopyOptionsDialog.ParentWebUrls = parentWebUrls;
            ListCopyOptionsDialog.IsListCopy = true;
            ListCopyOptionsDialog.IsWeb = isWeb;
            // CustomLocationUrl follows the same rule as in the pre-check dialog: empty for a null
            // or empty destSiteUrl, otherwise the decoded absolute path.
            ListCopyOptionsDialog.ListCopyOption.CustomLocationUrl = !String.IsNullOrEmpty(destSiteUrl) ? SKHelper.GetAbsoultePathFromUrl(destSiteUrl, DecodeType.DecodeUrl) : String.Empty;
            var dialogResult = await DialogManager.ShowModalPopup(ListCopyOptionsDialog, this);
            if (dialogResult.Result == MetroDialogResult.Ok)
            {
                IsBusy = false;

                // The dialog's Data is cast to ListCopyOptionsResultMessage, so an Ok result must
                // carry that type.
                await CheckAndProceedToMigration((ListCopyOptionsResultMessage)dialogResult.Data);
            }
        }

        /// <summary>
        /// True when the domain URL derived from the source connection's RootSiteUrl equals the
        /// selected resource's SiteUrl, ignoring case with invariant-culture rules.
        /// </summary>
        private Boolean IsConnectionIsSiteCollection()
        {
            var rootWebUrl = SourceExplorer.Connection.RootSiteUrl;
            rootWebUrl = SKHelper.GetDomianUrl(SourceExplorer.Connection.RootSiteUrl);
            return rootWebUrl.Equals(SourceExplorer.SelectedResource.Resource.SiteUrl, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
