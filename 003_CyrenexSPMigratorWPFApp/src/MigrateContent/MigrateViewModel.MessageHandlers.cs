/*
 * Handles the migration screen's messages and dialog results: it receives chosen migration
 * templates, drag-and-drop events, dialog-close notices, export requests and post-check requests,
 * and routes each one to the migration routine for the active tab. Each handler first checks that
 * the message's ViewModelId matches this screen's, so several open screens can share one event
 * aggregator without reacting to each other's messages. Before an overwrite copy whose source and
 * destination match, the handlers ask for confirmation with a warning dialog. Shared state such as
 * MigrationTemplate, IsTurbo, ActionType and the mapping collections is set here before the
 * migrate or schedule methods run, which then read it.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SharePoint.Client;
using Cyrenex.SKGovernance.Services;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.Turbo;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.SiteColumnExplorer;
using Cyrenex.SPMigrator.WPF.App.Controls.WorkflowExplorer;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Threading.Tasks;
using System.Web.UI.WebControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrateViewModel : MigrationBaseScreen, IHandle<SKMigrationTemplate>, IHandle<CloseDialogMessage>, IHandle<ExportToExcelMessage>, IHandle<StartPostCheckMigrationMessage>
    {
        #region Events

        /// <summary>
        /// Saves a migration report when SaveMode is Create, or updates it otherwise. A new report
        /// is tagged with this module, the screen's ViewModelId as correlation id and the turbo
        /// flag, then becomes CurrentMigrationSession. Any exception is logged and not rethrown, so
        /// a failed save never stops the migration that raised the event.
        /// </summary>
        private async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            try
            {
                if (e.SaveMode == SaveMode.Create)
                {
                    e.Report.Module = MigrationModule.SPMigrator;
                    e.Report.CorrelationId = ViewModelId;
                    e.Report.IsTurboMode = IsTurbo;
                    await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                    CurrentMigrationSession = e.Report;
                }
                else
                {
                    // When IsDataLow is set, the stored status is forced to Cancelled, whatever
                    // status the report carried in.
                    if (IsDataLow)
                        e.Report.Status = MigrationConclusion.Cancelled;
                    await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Opens the map options dialog unless a migration is running or a popup is already open.
        /// Because this is async void, IsAlreadyOpnedPopup is the only guard against opening the
        /// dialog twice, and it is cleared in finally so a failed or closed dialog does not block
        /// later calls.
        /// </summary>
        public async void ShowTemplateMenu()
        {
            if (IsMigrationInProgress || IsAlreadyOpnedPopup)
                return;

            try
            {
                IsAlreadyOpnedPopup = true;

                if (SelectedTabIndex == 0)
                {
                    // On tab 0 with a Central Administration connection, when the selection holds
                    // a web application, site collection or My Site, the connection's RootSiteUrl
                    // is refreshed from the connection explorer before the dialog's content
                    // factories are built.
                    if (SourceConnection.IsCentralAdmin && SourceExplorer.RawResources.Any(res => res.Resource.NodeType == SharePointSiteObject.WebApplication || res.Resource.NodeType == SharePointSiteObject.SiteCollection || res.Resource.NodeType == SharePointSiteObject.MySite))
                    {
                        SourceConnection.RootSiteUrl = SourceConnectionExplorer.Connection.RootSiteUrl;
                    }
                    if (TargetConnection.IsCentralAdmin && TargetExplorer.RawResources.Any(res => res.Resource.NodeType == SharePointSiteObject.WebApplication || res.Resource.NodeType == SharePointSiteObject.SiteCollection || res.Resource.NodeType == SharePointSiteObject.MySite))
                    {
                        TargetConnection.RootSiteUrl = TargetConnectionExplorer.Connection.RootSiteUrl;
                    }
                }


                // Tab 0 builds the source and target factories from the explorers' current
                // SiteUrl. Every other tab uses the connection's SiteUrl.
                var mapOptionDialog = new MapOptionsDialogViewModel(ViewModelId, EventAggregator, SPContentFactory(SourceConnection, SelectedTabIndex == 0 ? SourceExplorer.SiteUrl : SourceConnection.SiteUrl, MigrationBaseFactory), SPContentFactory(TargetConnection, SelectedTabIndex == 0 ? TargetExplorer.SiteUrl : TargetConnection.SiteUrl, MigrationBaseFactory),
                    MigrationBaseFactory, SelectedTabIndex) { MigrationConfig = MigrationConfig };
                await DialogManager.ShowModalPopup(mapOptionDialog, this);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsAlreadyOpnedPopup = false;
            }
        }

        /// <summary>
        /// Fills MigrationConfig with the current source and destination webs and the mapping sets,
        /// then shows the copy options dialog for the given site object and returns its result.
        /// Each mapping set keeps the value already loaded on this screen and reads the saved
        /// mappings only when that value is null.
        /// </summary>
        private async Task<MetroDialogResult> ViewSiteObjectCopyOptionDialog(SharePointSiteObject siteObject)
        {
            MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName);
            MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName);
            MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
            MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
            MigrationConfig.SiteTemplateMappings = (SiteTemplateMappings ?? GetSavedSiteTemplateMappings());
            var vm = new SiteItemCopyOptionsDialogViewModel(EventAggregator, ViewModelId, MigrationBaseFactory, siteObject, DialogManager);
            // Each case replaces the WebId on both webs with the one from that tab's explorers and
            // passes the source selection to the dialog. Any other site object keeps the SKWebInfo
            // objects built above and gets no selection.
            switch (siteObject)
            {
                case SharePointSiteObject.SiteGroup:
                    MigrationConfig.CurrentSourceWeb.WebId = SourceGroupExplorer.WebId;
                    MigrationConfig.CurrentDestinationWeb.WebId = TargetGroupExplorer.WebId;
                    vm.IsDrillDownIntoGrp = SourceGroupExplorer.ObjectType == SharePointSiteObject.User;
                    vm.SelectedItems = SourceGroupExplorer.SelectedItems.ToList();
                    break;
                case SharePointSiteObject.User:
                    MigrationConfig.CurrentSourceWeb.WebId = SourceUserExplorer.WebId;
                    MigrationConfig.CurrentDestinationWeb.WebId = TargetUserExplorer.WebId;
                    vm.SelectedItems = SourceUserExplorer.SelectedItems.ToList();
                    break;
                case SharePointSiteObject.PermissionLevel:
                    MigrationConfig.CurrentSourceWeb.WebId = SourcePermissionExplorer.WebId;
                    MigrationConfig.CurrentDestinationWeb.WebId = TargetPermissionExplorer.WebId;
                    vm.SelectedItems = SourcePermissionExplorer.SelectedItems.ToList();
                    break;
                // The term store's Copy button opens the dialog for the TaxonomySessionGroup.
                case SharePointSiteObject.ManagedMetaData:
                case SharePointSiteObject.TaxonomySessionGroup:
                    MigrationConfig.CurrentSourceWeb.WebId = SourceManagedMetadataExplorer.WebId;
                    MigrationConfig.CurrentDestinationWeb.WebId = TargetManagedMetadataExplorer.WebId;
                    vm.MetaDataSelectedItems = SourceManagedMetadataExplorer.SelectedItems.ToList();
                    vm.skTermGrps = SourceManagedMetadataExplorer.TermSetGroups.ToList();
                    vm.DestSelectedItem = TargetManagedMetadataExplorer.CurrentTermGroup;
                    // The destination is the target's current term group, or its current term set
                    // when no group is current.
                    if (vm.DestSelectedItem == null)
                    {
                        vm.DestSelectedItem = TargetManagedMetadataExplorer.CurrentTermSet;
                    }
                    break;
            }
            return await DialogManager.ShowModalPopup(vm, this);
        }

        /// <summary>
        /// Applies a template sent for this screen. Turbo mode is switched off each time. Only the
        /// managed metadata tab (index 7) starts a migration here. With overwrite behaviour, a
        /// possible collision with the target is checked first, and a collision triggers a
        /// confirmation before MigrateMetaData runs.
        /// </summary>
        public async void Handle(SKMigrationTemplate migrationTemplate)
        {
            if (migrationTemplate.ViewModelId == ViewModelId)
            {
                MigrationTemplate = migrationTemplate;

                IsTurbo = false;
                if (SelectedTabIndex == 7)
                {
                    if (MigrationTemplate.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.OverWriteExisting)
                    {
                        bool canMigrate = true;

                        // The type of the first selected item decides which check runs. This
                        // assumes the selection holds a single kind of item: groups, term sets or
                        // terms.
                        if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTermGroup))
                        {
                            foreach (var termGrp in SourceManagedMetadataExplorer.SelectedItems)
                            {
                                // Any selected group whose GroupID already exists in the first
                                // entry of the target's group set marks a collision. The loop
                                // stops at the first match.
                                if (TargetManagedMetadataExplorer.ManagedDataGroupSet[0].TermGroups.Any(grp => grp.GroupID == ((MetaDataTermGroup)termGrp).GroupID))
                                {
                                    canMigrate = false;
                                    break;
                                }
                            }
                        }
                        else if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTermSet))
                        {
                            // For term sets, a collision is any source term group whose Id equals
                            // the GroupID of the target's current term group.
                            canMigrate = !SourceManagedMetadataExplorer.TermSetGroups.Any(termGrps => termGrps.Id.Equals(TargetManagedMetadataExplorer.CurrentTermGroup.GroupID));

                        }
                        else if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTerm) && SourceManagedMetadataExplorer.CurrentTerm.TermSetID == TargetManagedMetadataExplorer.CurrentTermSet.TermSetID)
                        {
                            canMigrate = false;
                        }

                        if (canMigrate)
                            await MigrateMetaData();
                        else
                        {
                            var res = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.Warning, Constant.CopyAndReplaceWarningMsg, Constant.ProceedAnyway), this);
                            if (res == MetroDialogResult.Ok)
                                await MigrateMetaData();
                        }
                    }
                    else
                        await MigrateMetaData();
                }
            }
        }

        /// <summary>
        /// Hides the dialog named by the message's DialogType. Closing the completion dialog also
        /// clears the cancellation flag and the finished report, so the next migration starts
        /// without them.
        /// </summary>
        public void Handle(CloseDialogMessage message)
        {
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(AddConnectionDialogViewModel))
                {
                    AddConnectionDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    IsCancellationInProgress = false;
                    MigrationConfig.Report = null;
                    MigrationCompleteDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(ActionFailureDialogViewModel))
                {
                    ActionFailureDialogVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Runs or schedules a site collection copy. It asks for confirmation only when every one
        /// of these holds: overwrite is chosen, source and target are the same site and web,
        /// exactly one non-My Site resource is selected, and that resource's last URL segment
        /// equals the template's SourceWebUrlName, ignoring case.
        /// </summary>
        public async Task ProceedSiteCopy(CopySiteCollectionTemplateMessage message)
        {
            var canMigrate = false;

            if (message.SKMigrationTemplate.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.OverWriteExisting &&
                IsSrcAndDestSame(SourceExplorer.SiteUrl, TargetExplorer.SiteUrl, SourceExplorer.WebId, TargetExplorer.WebId) && SourceExplorer.SelectedResources.Count == 1
                && !SourceExplorer.IsMySite && string.Equals(SourceExplorer.SelectedResource.Resource.SiteUrl.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Last(), message.SKMigrationTemplate.ListCopyOption.SourceWebUrlName, StringComparison.CurrentCultureIgnoreCase))
            {
                canMigrate = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.Warning, Constant.CopyAndReplaceWarningMsg, Constant.ProceedAnyway), this) == MetroDialogResult.Ok;
            }
            else
                canMigrate = true;

            if (canMigrate)
            {
                MigrationTemplate = message.SKMigrationTemplate;
                IsTurbo = MigrationTemplate.ListCopyOption.IsTurboEnabled;
                // Site template mappings come from this screen, then from the saved set.
                // GetSiteTemplateMappings is called only when both are null.
                SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();
                if (SiteTemplateMappings == null)
                {
                    await GetSiteTemplateMappings();
                }
                // The schedule choice comes from the site copy options dialog field, not from the
                // message.
                if (_siteCopyOptionsDialog.IsScheduledMigration)
                {
                    await ScheduleSiteCollectionMigration();
                }
                else
                {
                    await MigrateSiteCollection();
                }
            }
        }
        /// <summary>
        /// For overwrite copies, it works out per tab whether to show the replace warning before
        /// StartSubTabsMigration. canProceed starts true, so tabs not listed in the switch always
        /// get the warning. Non-overwrite copies go straight to migration.
        /// </summary>
        private async Task CheckAndProceedToMigration(ListCopyOptionsResultMessage message)
        {
            if (message.SKMigrationTemplate.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.OverWriteExisting)
            {
                var canProceed = true;
                var isDestUrlSame = false;

                switch (SelectedTabIndex)
                {
                    case 0:
                        // On tab 0, when the sites and webs match, a single selection gets the
                        // warning only when its URL matches the destination. Lists and libraries
                        // compare the full URL with the trimmed ListUrl. Webs compare the last URL
                        // segment with SourceWebUrlName. Any other node type leaves the flag
                        // false. Several selected resources always get the warning.
                        canProceed = IsSrcAndDestSame(SourceExplorer.SiteUrl, TargetExplorer.SiteUrl, SourceExplorer.WebId, TargetExplorer.WebId);
                        if (canProceed)
                        {
                            if (SourceExplorer.SelectedResources.Count == 1)
                            {
                                if (SourceExplorer.SelectedResources.All(r => r.Resource.NodeType == SharePointSiteObject.List || r.Resource.NodeType == SharePointSiteObject.DocumentLibrary))
                                    isDestUrlSame = string.Equals(SourceExplorer.SelectedResource.Resource.Url, message.SKMigrationTemplate.ListCopyOption.ListUrl.Trim(), StringComparison.CurrentCultureIgnoreCase);
                                else if (SourceExplorer.SelectedResources.All(r => r.Resource.NodeType == SharePointSiteObject.Web))
                                    isDestUrlSame = message.SKMigrationTemplate.ListCopyOption.SourceWebUrlName.ToLower() == SourceExplorer.SelectedResource.Resource.SiteUrl.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Last().ToLower();
                                canProceed = isDestUrlSame;
                            }
                            else
                                canProceed = true;
                        }
                        break;
                    case 1:
                        // Tabs 1, 2 and 6 compare the connections' site URLs and the WebIds from
                        // their content type, site column or workflow explorers.
                        canProceed = IsSrcAndDestSame(SourceConnection.SiteUrl, TargetConnection.SiteUrl, SourceContentTypeExplorer.WebId, TargetContentTypeExplorer.WebId);
                        break;
                    case 2:
                        canProceed = IsSrcAndDestSame(SourceConnection.SiteUrl, TargetConnection.SiteUrl, SourceSiteColumnExplorer.WebId, TargetSiteColumnExplorer.WebId);
                        break;
                    case 6:
                        canProceed = IsSrcAndDestSame(SourceConnection.SiteUrl, TargetConnection.SiteUrl, SourceWorkflowExplorer.WebId, TargetWorkflowExplorer.WebId);
                        break;
                }

                if (canProceed)
                {
                    var res = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.Warning, Constant.CopyAndReplaceWarningMsg, Constant.ProceedAnyway), this);
                    if (res == MetroDialogResult.Ok)
                        await StartSubTabsMigration(message);
                }
                else
                {
                    await StartSubTabsMigration(message);
                }
            }
            else
            {
                await StartSubTabsMigration(message);
            }

        }

        /// <summary>
        /// Stores the action type, template and turbo flag that the migrate and schedule methods
        /// read, then dispatches on the kind of copy options. Only sub webs and libraries can be
        /// scheduled. Only the sub-web path loads site template mappings, using the same fallback
        /// as the site collection copy.
        /// </summary>
        private async Task StartSubTabsMigration(ListCopyOptionsResultMessage message)
        {
            ActionType = message.ActionType;
            MigrationTemplate = message.SKMigrationTemplate;
            IsTurbo = MigrationTemplate.ListCopyOption.IsTurboEnabled;

            switch (message.ListCopyOptionsFor)
            {
                case ListCopyOptionsFor.SubWebLists:
                    SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();
                    if (SiteTemplateMappings == null)
                        await GetSiteTemplateMappings();
                    if (message.IsScheduledMigration)
                        await ScheduleWebMigration(message);
                    else
                        await MigrateWebs();
                    break;
                case ListCopyOptionsFor.Libraries:
                    if (message.IsScheduledMigration)
                        await ScheduleListMigration(message);
                    else
                        await MigrateLists();
                    break;
                case ListCopyOptionsFor.SiteOrListColumn:
                    await MigrateSiteColumns();
                    break;
                case ListCopyOptionsFor.SiteOrListContentType:
                    await MigrateContentTypes();
                    break;
                case ListCopyOptionsFor.WorkFlow:
                    await MigrateWorkflow();
                    break;
            }
        }

        private bool IsSrcAndDestSame(string sourceSiteUrl, string destSiteiteUrl, string sourceWebId, string destWebId)
        {
            return sourceSiteUrl.Equals(destSiteiteUrl) && sourceWebId == destWebId;
        }

        /// <summary>
        /// True only while a drag-and-drop copy is being handled. It is set and cleared together
        /// with IsBusy.
        /// </summary>
        private bool isDragFromSource { get; set; }

        /// <summary>
        /// Starts a copy for an object dragged onto this screen. It is ignored while the screen is
        /// busy, which keeps drops from overlapping. Each site object type runs its copy only when
        /// the matching Can* flag allows it. Errors are logged, and the busy and drag flags are
        /// always cleared in finally.
        /// </summary>
        public override async void Handle(DraggedMessage message)
        {
            if (message.ViewModelId == ViewModelId)
            {
                if (IsBusy == false)
                {
                    try
                    {
                        IsBusy = isDragFromSource = true;

                        switch (message.SharePointSiteObject)
                        {
                            case SharePointSiteObject.SiteContentType:
                                if (CanCopyContentType)
                                    await CopyContentType(ActionType.Copy);
                                break;
                            case SharePointSiteObject.Column:
                                if (CanCopySiteColumn)
                                    await CopySiteColumn();
                                break;
                            case SharePointSiteObject.User:
                                // A dragged user falls back to a group copy on tab 4 when users
                                // cannot be copied there.
                                if (CanCopyUsers)
                                    await CopyUsers(ActionType.Copy);
                                else if (SelectedTabIndex == 4 && CanCopyGroups)
                                    await CopyGroups(ActionType.Copy);
                                break;
                            case SharePointSiteObject.SiteGroup:
                                if (CanCopyGroups)
                                    await CopyGroups(ActionType.Copy);
                                break;
                            case SharePointSiteObject.Workflow:
                                if (CanCopyWorkflow)
                                    await CopyWorkflow(ActionType.Copy);
                                break;
                            case SharePointSiteObject.PermissionLevel:
                                if (CanCopyPermissions)
                                    await CopyPermissions();
                                break;
                            // Terms, term sets and term groups all share one managed metadata copy
                            // path.
                            case SharePointSiteObject.ManagedMetaDataTerm:
                            case SharePointSiteObject.ManagedMetaDataTermSet:
                            case SharePointSiteObject.ManagedMetaDataGroup:
                                if (CanCopyManagedMetaData)
                                    await CopyManagedMetadata();
                                break;
                            // Sites, webs, lists, libraries, folders and files all go through the
                            // general Copy routine.
                            case SharePointSiteObject.SiteCollection:
                            case SharePointSiteObject.Web:
                            case SharePointSiteObject.List:
                            case SharePointSiteObject.DocumentLibrary:
                            case SharePointSiteObject.Folder:
                            case SharePointSiteObject.File:
                                if (CanCopy)
                                    await Copy();
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        MigrationConfig.Logger.LogException(ex, "");
                    }
                    finally
                    {
                        IsBusy = isDragFromSource = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only managed metadata exports are handled. Other object types are ignored.
        /// </summary>
        public void Handle(ExportToExcelMessage message)
        {
            if (message.ViewModelId == ViewModelId && message.SharePointSiteObject == SharePointSiteObject.ManagedMetaData)
                ExportMMDTOExcel();
        }

        /// <summary>
        /// Resets the same state that closing the completion dialog resets, then runs the
        /// post-migration check for the active tab. Tabs other than 0, 6 and 7 do nothing after the
        /// reset.
        /// </summary>
        public async void Handle(StartPostCheckMigrationMessage message)
        {
            if (ViewModelId == message.ViewModelId)
            {
                IsCancellationInProgress = false;
                MigrationConfig.Report = null;
                MigrationCompleteDialogVisibility = Visibility.Collapsed;
                switch (SelectedTabIndex)
                {
                    case 0:
                        // IsAutoPostMigration marks the check as started automatically while it
                        // runs. Only WebException is caught and logged here, and the flag is
                        // cleared after the check.
                        IsAutoPostMigration = true;
                        try
                        {
                            await PostMigrationCheck();
                        }
                        catch (System.Net.WebException ex)
                        {
                            MigrationConfig.Logger.LogException(ex);
                        }
                        IsAutoPostMigration = false;
                        break;
                    case 6:
                        await StartPostCheckMigrationForWorkflows();
                        break;
                    case 7:
                        await PostCopyManagedMetadata();
                        break;
                }

            }
        }

        /// <summary>
        /// Builds a content factory for the target connection at the workflow explorer's site URL
        /// and returns the parent webs that the factory reports as accessible.
        /// </summary>
        private List<string> GetTargetWorkflowParentWebs() => SPContentFactory(TargetConnection, TargetWorkflowExplorer.SiteUrl, MigrationBaseFactory).GetAccessibleParentWebs();

        #endregion
    }
}
