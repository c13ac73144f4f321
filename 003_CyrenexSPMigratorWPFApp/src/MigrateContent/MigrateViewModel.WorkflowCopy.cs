/*
 * Sets up site and list copy options, maps site templates between source and target, gates the
 * copy and import commands, and runs workflow copy, migrate and post-check sessions. All three
 * workflow runs follow one sequence: prepare, fill the shared MigrationConfig from both
 * connections and the workflow explorers, and take mappings from cached properties or the mappings
 * store. They then start a report and a background StartListening task, run a migrator over the
 * selected workflows, mark adding finished and await that task before setting the status. Their
 * finally blocks update the report, refresh the target explorer and show the completion dialog.
 * Mapping properties, IsBusy, ActionType and BlockingCollectionHandle are shared with the rest of
 * the class.
 */
#region NameSpaces

using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.SiteCopyOptionsDialog;
using Cyrenex.SPMigrator.WPF.App.Messages;
using NormeZo;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using ZetaLongPaths;

#endregion

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrateViewModel : MigrationBaseScreen, IHandle<SKMigrationTemplate>, IHandle<CloseDialogMessage>,
        IHandle<ExportToExcelMessage>, IHandle<StartPostCheckMigrationMessage>
    {
        /// <summary>
        /// Builds and shows the copy options dialog, shaping its header visibility from the
        /// isWeb/isMuilti pair, and runs ProceedSiteCopy only when the user confirms with Ok.
        /// </summary>
        private async Task ShowSiteCopyOptionsDialog(bool isWeb = false, bool isMuilti = false,
            string srcWebUrlName = null, string destWebTitle = null,
            string listTitle = null, string webId = null, bool canMigrateAsSubsite = false)
        {
            // IsBusy is cleared only at the end, after the dialog closes and any confirmed copy
            // has finished.
            IsBusy = true;
            List<SiteCollectionPath> siteCollectionPrefixes;
            List<string> siteQuotaTemplates;
            // Both lookups query the target connection, and the migrator is disposed before the
            // dialog opens; webId only affects the collection paths.
            using (var migrator = MigrationBaseFactory.GetInstance<ISKPageRequestCalls>())
            {
                // Loads the Site Collection Paths              
                siteCollectionPrefixes = migrator.GetSiteCollectionPrefixes(webId, TargetConnection);
                // Loads the quota templates
                siteQuotaTemplates = migrator.GetSiteQuotaTemplates(TargetConnection);
            }

            // A new dialog instance is created on each call and kept in _siteCopyOptionsDialog.
            _siteCopyOptionsDialog = new SiteCopyOptionsDialogViewModel(EventAggregator, ViewModelId,
                siteCollectionPrefixes, siteQuotaTemplates);

            _siteCopyOptionsDialog.MigrationConfig = MigrationConfig;
            // Four cases: web+multi, web only, multi only, neither. For example isWeb=true and
            // isMuilti=false shows the web header, hides the list header, and then fills the
            // single list options in the !isMuilti block below.
            if (isWeb && isMuilti)
            {
                _siteCopyOptionsDialog.IsMultipleWeb = true;
                _siteCopyOptionsDialog.WebHeaderVisibillity = Visibility.Collapsed;
                _siteCopyOptionsDialog.ListHeaderVisibility = Visibility.Collapsed;
                // The subsite header appears only when exactly one source resource is selected.
                // The destination web title then comes from the first target node of type
                // ParentWeb, or stays null if there is none.
                if (canMigrateAsSubsite && SourceExplorer.SelectedResources.Count == 1)
                {
                    _siteCopyOptionsDialog.ODBWebHeaderVisibility = Visibility.Visible;
                    // The ?. chain makes a missing ParentWeb node yield a null title instead of
                    // throwing.
                    _siteCopyOptionsDialog.ListCopyOption.DestinationWebTitle = TargetExplorer.Resources.OfType<ResourceNode>().FirstOrDefault(r=> r.Resource.NodeType == SharePointSiteObject.ParentWeb)?.Resource?.Name;
                    _siteCopyOptionsDialog.ListCopyOption.Title = listTitle;
                    _siteCopyOptionsDialog.ListCopyOption.SourceWebUrlName = srcWebUrlName;
                    _siteCopyOptionsDialog.ListCopyOption.IsSingleList = true;
                }                
            }
            else if (isWeb)
            {
                // Single web copy: the web header is shown and the list header is hidden.
                _siteCopyOptionsDialog.WebHeaderVisibillity = Visibility.Visible;
                _siteCopyOptionsDialog.ListHeaderVisibility = Visibility.Collapsed;
            }
            else if (isMuilti)
            {
                // Multiple non-web items: both headers are hidden.
                _siteCopyOptionsDialog.WebHeaderVisibillity = Visibility.Collapsed;
                _siteCopyOptionsDialog.ListHeaderVisibility = Visibility.Collapsed;
            }
            else
            {
                // Single list copy: the list header is hidden on tabs 1 and 2 and shown on any
                // other tab.
                _siteCopyOptionsDialog.WebHeaderVisibillity = Visibility.Collapsed;
                if (SelectedTabIndex == 1 || SelectedTabIndex == 2)
                    _siteCopyOptionsDialog.ListHeaderVisibility = Visibility.Collapsed;
                else
                    _siteCopyOptionsDialog.ListHeaderVisibility = Visibility.Visible;
            }

            // Single selections carry the caller's titles into ListCopyOption. Multi selections
            // set only IsMultipleList and keep whatever the web+multi branch may already have
            // written.
            if (!isMuilti)
            {
                _siteCopyOptionsDialog.ListCopyOption.Title = listTitle;
                _siteCopyOptionsDialog.ListCopyOption.DestinationWebTitle = destWebTitle;
                _siteCopyOptionsDialog.ListCopyOption.SourceWebUrlName = srcWebUrlName;
                _siteCopyOptionsDialog.ListCopyOption.IsSingleList = true;
            }
            else
            {
                // In the web+multi case with the subsite option, this runs in addition to the
                // single list values set above.
                _siteCopyOptionsDialog.IsMultipleList = true;
            }

            // Turbo is offered only with an Azure connection and an on-premises target; the check
            // below can still turn it off.
            _siteCopyOptionsDialog.ShowTurboButton = HasAzureConection && TargetConnection.Environment == SharePointEnvironment.OnPremises;
            // Set true either for a My Site source or when any selected resource is a
            // ContentLibrary node.
            _siteCopyOptionsDialog.CanProceedCopyForMysites = SourceExplorer.IsMySite || SourceExplorer.SelectedResources.Any(res => res.Resource.NodeType == SharePointSiteObject.ContentLibrary);
            // Requires a My Site source and a target that is not SharePoint Online, unlike
            // CanProceedCopyForMysites.
            _siteCopyOptionsDialog.IsMySite = SourceExplorer.IsMySite && TargetConnection.SPVersion != SharePointVersion.SPOnline;
            _siteCopyOptionsDialog.IsWeb = isWeb;
            _siteCopyOptionsDialog.IsListCopy = true;
            _siteCopyOptionsDialog.ListCopyOption.CanMigrateODBAsSubsite = canMigrateAsSubsite;

            // Any My Site or content library copy hides the turbo button, whatever was computed
            // earlier.
            if (_siteCopyOptionsDialog.CanProceedCopyForMysites)
                _siteCopyOptionsDialog.ShowTurboButton = false;

            // dialogResult.Data is cast to CopySiteCollectionTemplateMessage only on Ok; Cancel
            // skips the copy.
            var dialogResult = await DialogManager.ShowModalPopup(_siteCopyOptionsDialog, this);
            if (dialogResult.Result == MetroDialogManager.MetroDialogResult.Ok)
                await ProceedSiteCopy((CopySiteCollectionTemplateMessage)dialogResult.Data);
            // Cleared whether or not the copy ran.
            IsBusy = false;
        }

        /// <summary>
        /// Loads template lists from both sites and marks each source template that has an exact
        /// match on the target. It then puts a default entry first and stores the result in
        /// SiteTemplateMappings; errors are logged and leave the property unchanged.
        /// </summary>
        private async Task GetSiteTemplateMappings()
        {
            try
            {
                // Runs on a thread pool thread so the UI stays responsive. Source and target calls
                // pass the same numeric argument and differ only in the boolean flag.
                var sourceSiteTemplates =
                    await Task.Run(() => SPContentFactory.Invoke(SourceConnection, SourceExplorer.Connection.SiteUrl,
                        MigrationBaseFactory).GetTemplateMappings(1033u, false));

                // Target templates are fetched the same way from the target connection and site
                // URL.
                var targetSiteTemplates =
                    await Task.Run(() => SPContentFactory.Invoke(TargetConnection, TargetExplorer.Connection.SiteUrl,
                        MigrationBaseFactory).GetTemplateMappings(1033u, true));

                // For each target template, the first source template with the same TemplateId and
                // Title gets MappedTemplate set to that id. For example a source list {BLOG#0
                // "Blog", STS#0 "Team"} and a target {STS#0 "Team"} sets index 1 to "STS#0" and
                // leaves BLOG#0 untouched.
                foreach (var item in targetSiteTemplates)
                { 
                    // foreach gives no position, so this counter tracks it to write back through
                    // the list indexer; it starts again at 0 for each target template.
                    int index = 0;
                    foreach (var temp in sourceSiteTemplates)
                    {
                        // Both id and title must match. The same id with a different title is not
                        // mapped.
                        if (temp.TemplateId == item.TemplateId && temp.Title == item.Title)
                        {
                            sourceSiteTemplates[index].MappedTemplate = item.TemplateId;
                            break;
                        }
                        index++;
                    } 
                }

                // The default is based on the target's STS#0 template, or on the first target
                // template if STS#0 is absent.
                TemplateInfo destDefaultTemplate =
                    targetSiteTemplates.FirstOrDefault(t => t.TemplateId == "STS#0") ??
                    targetSiteTemplates.FirstOrDefault();

                // A new TemplateInfo is built from the chosen target template so that renaming it
                // does not change the entry in targetSiteTemplates. It maps to its own id.
                TemplateInfo defaultTemplate = new TemplateInfo(destDefaultTemplate);
                defaultTemplate.MappedTemplate = defaultTemplate.TemplateId;
                defaultTemplate.Title = "Cyrenex Default Site Template";

                // Inserting at index 0 puts the default ahead of every real source template.
                sourceSiteTemplates.Insert(0, defaultTemplate);

                SiteTemplateMappings = new SKSiteTemplateMappings()
                {
                    SourceAvailableTemplates = sourceSiteTemplates,
                    TargetAvailableTemplates = targetSiteTemplates,
                    SourceUrl = SourceExplorer.SiteUrl,
                    TargetUrl = TargetExplorer.SiteUrl
                };
            }
            catch (Exception ex)
            {
                // Any failure, including in either background load, is only logged, so callers see
                // no exception and no new mappings.
                MigrationConfig.Logger.LogException(ex);
            }
        }

        #region Properties



        /// <summary>
        /// Command guard: both content type explorers must exist, no migration may be running,
        /// neither side may be busy or in error, and at least one source item must be selected. The
        /// null checks come first so the later member accesses never run on a null explorer.
        /// </summary>
        public bool CanCopyContentType
        {
            get
            {
                return SourceContentTypeExplorer != null && TargetContentTypeExplorer != null &&
                       !IsMigrationInProgress
                       && !TargetContentTypeExplorer.IsBusy && !SourceContentTypeExplorer.IsBusy &&
                       !SourceContentTypeExplorer.HasErrors
                       && !TargetContentTypeExplorer.HasErrors && SourceContentTypeExplorer.SelectedItems.Count > 0;
            }
        }

        /// <summary>
        /// Same gate as content types, applied to the site column explorers.
        /// </summary>
        public bool CanCopySiteColumn
        {
            get
            {
                return SourceSiteColumnExplorer != null && TargetSiteColumnExplorer != null &&
                       !IsMigrationInProgress
                       && !TargetSiteColumnExplorer.IsBusy && !SourceSiteColumnExplorer.IsBusy &&
                       !SourceSiteColumnExplorer.HasErrors
                       && !TargetSiteColumnExplorer.HasErrors && SourceSiteColumnExplorer.SelectedItems.Count > 0;
            }
        }

        /// <summary>
        /// Same gate applied to the user explorers.
        /// </summary>
        public bool CanCopyUsers
        {
            get
            {
                return SourceUserExplorer != null && TargetUserExplorer != null && !IsMigrationInProgress
                       && !TargetUserExplorer.IsBusy && !SourceUserExplorer.IsBusy && !SourceUserExplorer.HasErrors
                       && !TargetUserExplorer.HasErrors && SourceUserExplorer.SelectedItems.Count > 0;
            }
        }

        /// <summary>
        /// Same gate for groups, plus both explorers must be in the same drill-down state; for
        /// example a drilled-down source and a top-level target disable the copy.
        /// </summary>
        public bool CanCopyGroups
        {
            get
            {
                return SourceGroupExplorer != null && TargetGroupExplorer != null && !IsMigrationInProgress
                       && !TargetGroupExplorer.IsBusy && !SourceGroupExplorer.IsBusy &&
                       TargetGroupExplorer.IsDrillDown == SourceGroupExplorer.IsDrillDown
                       && !SourceGroupExplorer.HasErrors
                       && !TargetGroupExplorer.HasErrors && SourceGroupExplorer.SelectedItems.Count > 0;
            }
        }

        /// <summary>
        /// Same gate applied to the permission explorers.
        /// </summary>
        public bool CanCopyPermissions
        {
            get
            {
                return SourcePermissionExplorer != null && TargetPermissionExplorer != null &&
                       !IsMigrationInProgress && !TargetPermissionExplorer.IsBusy &&
                       !SourcePermissionExplorer.IsBusy
                       && !SourcePermissionExplorer.HasErrors && !TargetPermissionExplorer.HasErrors &&
                       SourcePermissionExplorer.SelectedItems.Count > 0;
            }
        }

        /// <summary>
        /// Same gate for workflows. It also checks SelectedItems for null before reading Count.
        /// </summary>
        public bool CanCopyWorkflow
        {
            get
            {
                // The selection check comes before the busy and error checks, so a null or empty
                // selection returns false at once.
                return SourceWorkflowExplorer != null && TargetWorkflowExplorer != null &&
                       SourceWorkflowExplorer.SelectedItems != null && SourceWorkflowExplorer.SelectedItems.Count > 0
                       && !IsMigrationInProgress
                       && !TargetWorkflowExplorer.IsBusy && !SourceWorkflowExplorer.IsBusy &&
                       !SourceWorkflowExplorer.HasErrors &&
                       !TargetWorkflowExplorer.HasErrors;
            }
        }

        /// <summary>
        /// Enables metadata copy only when the selection, the target state and CanCopySelectedItems
        /// all allow it.
        /// </summary>
        public bool CanCopyManagedMetaData
        {
            get
            {
                // The selection must be non-null and non-empty, and the target must exist and have
                // items, before CanCopySelectedItems runs, because that method reads
                // SelectedItems[0] and the target's current term group or set.
                return SourceManagedMetadataExplorer?.SelectedItems != null &&
                       SourceManagedMetadataExplorer.SelectedItems.Count > 0 &&
                       TargetManagedMetadataExplorer != null && TargetManagedMetadataExplorer.HasItems &&
                       CanCopySelectedItems() && !IsMigrationInProgress
                       && !TargetManagedMetadataExplorer.IsBusy && !SourceManagedMetadataExplorer.IsBusy &&
                       !SourceManagedMetadataExplorer.HasErrors
                       && !TargetManagedMetadataExplorer.HasErrors;
            }
        }

        /// <summary>
        /// Import needs only a ready target with items and no running migration; no source
        /// selection is required.
        /// </summary>
        public bool CanImportManagedMetaData
        {
            get
            {
                return !IsMigrationInProgress && TargetManagedMetadataExplorer != null &&
                       !TargetManagedMetadataExplorer.IsBusy && !TargetManagedMetadataExplorer.HasErrors &&
                       TargetManagedMetadataExplorer.HasItems;
            }
        }


        #endregion

        #region Metadata

        /// <summary>
        /// Only the first selected item decides the result. Precondition: the selection is
        /// non-empty, as CanCopyManagedMetaData checks first.
        /// </summary>
        private bool CanCopySelectedItems()
        {
            // && binds tighter than ||. A term group always passes, a term set needs a current
            // term group on the target, a term needs a current term set, and any other type
            // returns false.
            return
            SourceManagedMetadataExplorer.SelectedItems[0] is MetaDataTermGroup ||
            SourceManagedMetadataExplorer.SelectedItems[0] is MetaDataTermSet && TargetManagedMetadataExplorer.CurrentTermGroup != null ||
            SourceManagedMetadataExplorer.SelectedItems[0] is MetaDataTerm && TargetManagedMetadataExplorer.CurrentTermSet != null;

        }

        /// <summary>
        /// async void, so callers cannot await it and any exception after the first await is not
        /// returned to them.
        /// </summary>
        public async void ImportManagedMetaData()
        {
            MetadataImportViewModel managedMetadataImportDialog =
                new MetadataImportViewModel(EventAggregator, MigrationConfig, ViewModelId);

            // The import dialog is modal; nothing happens unless it returns Ok.
            var dialogResult = await DialogManager.ShowModalPopup(managedMetadataImportDialog, this);
            if (dialogResult.Result == MetroDialogManager.MetroDialogResult.Ok)
            {
                // The chosen options go into the shared _taxonomyImportOptions field before the
                // import starts.
                _taxonomyImportOptions = ((TaxonomyImportOptionsMessage)dialogResult.Data).Options;

                // Called without await.
                ImportTermFromExcel();
            }
        }

        #endregion

        #region Copy Records

        /// <summary>
        /// Opens the taxonomy copy options dialog after the disk space check passes and the
        /// explorers are ready.
        /// </summary>
        public async Task CopyManagedMetadata()
        {
            // A false result from the low disk space check ends the call with no copy.
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                // A drag from the source is allowed through even while IsBusy is set.
                if (SourceManagedMetadataExplorer != null && TargetManagedMetadataExplorer != null &&
                !IsMigrationInProgress && (!IsBusy || isDragFromSource))
                {
                    IsBusy = true;
                    await ViewSiteObjectCopyOptionDialog(SharePointSiteObject.TaxonomySessionGroup);
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Looks up saved template mappings under the key "sourceSiteUrl::targetSiteUrl".
        /// </summary>
        private SKSiteTemplateMappings GetSavedSiteTemplateMappings()
        {
            // Runs synchronously on the calling thread, unlike the two loaders below.
            SiteTemplateMappingMessage mappings = MappingsStore.GetSavedMappings<SiteTemplateMappingMessage>(SKConstant.SiteTemplatePath, SourceConnection.SiteUrl + "::" + TargetConnection.SiteUrl);

            // The property is overwritten even when nothing was saved, so a missing entry clears
            // any mappings loaded earlier.
            SKSiteTemplateMappings savedMappings = mappings?.SiteTemplateMapping;
            SiteTemplateMappings = savedMappings;
            return savedMappings;
        }

        /// <summary>
        /// Loads saved permission level mappings on a thread pool thread, using the same site URL
        /// key form as the template mappings.
        /// </summary>
        private async Task<List<SKPermission>> GetSavedPermissionLevelMappings()
        {
            return await Task.Run(() =>
            {
                // The key joins the two site URLs with "::".
                var mappings = MappingsStore.GetSavedMappings<PermissionLevelMappingMessage>(SKConstant.PermissionLevelPath, SourceConnection.SiteUrl + "::" + TargetConnection.SiteUrl);

                // Assigns the cached property and returns the same value, which may be null when
                // nothing was saved.
                return PermisssionLevelMappings = mappings?.PermissionMappings;
            });
        }

        /// <summary>
        /// Loads saved people and group mappings keyed by root site URLs rather than site URLs.
        /// </summary>
        private async Task<List<SKPeopleOrGroupInfo>> GetSavedPeopleOrGroupMappings()
        {
            return await Task.Run(() =>
            {
                // A trailing slash is added to each root URL when missing, so "X" and "X/" give
                // the same key "X/::Y/".
                var mappings = MappingsStore.GetSavedMappings<UsersOrGroupsMappingMessage>(SKConstant.UsersOrGroupsPath, SourceConnection.RootSiteUrl + (SourceConnection.RootSiteUrl.EndsWith("/") ? "" : "/") + "::" + TargetConnection.RootSiteUrl + (TargetConnection.RootSiteUrl.EndsWith("/") ? "" : "/"));

                return PeopleOrGroupMappings = mappings?.UserOrGroupMappings;
            });
        }

        /// <summary>
        /// Copies or restores the selected workflows depending on actionType. The finally block
        /// runs even when the guard or the empty selection skipped the work.
        /// </summary>
        public async Task CopyWorkflow(ActionType actionType)
        {
            try
            {
                // A drag from the source is allowed through even while IsBusy is set, the same as
                // for the metadata copy.
                if (SourceWorkflowExplorer != null && TargetWorkflowExplorer != null &&  !IsMigrationInProgress &&
                    (!IsBusy || isDragFromSource))
                {
                    if (SourceWorkflowExplorer.SelectedItems.Count > 0)
                    {
                        // Runs before MigrationConfig is filled for this session.
                        PrepareForMigration();

                        // Awaited before any configuration, so the override is in place before the
                        // workflow migrator is created.
                        await WorkflowHelper.OverrideEntryPointSPContentFactory();

                        ActionType = actionType;
                        // Restore maps to SaveMode.Restore; every other action maps to
                        // SaveMode.Add.
                        ContentCopyType = actionType == ActionType.Restore ? SaveMode.Restore : SaveMode.Add;

                        MigrationConfig.ActionType = ActionType;
                        MigrationConfig.SourceConnection = SourceConnection;
                        MigrationConfig.DestinationConnection = TargetConnection;
                        MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceWorkflowExplorer.WebId);
                        MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetWorkflowExplorer.WebId);
                        MigrationConfig.Template = MigrationTemplate;
                        MigrationConfig.CancellationToken = CancelSource.Token;
                        MigrationConfig.cts = CancelSource;
                        // The suffix is chosen from MigrationConfig.Action, which is read here and
                        // not taken from the ActionType just assigned.
                        if (MigrationConfig.Action == ActionType.PostCheck)
                            MigrationConfig.AppendToFileName = "_PostCheck";
                        else
                            MigrationConfig.AppendToFileName = "";

                        // Cached mappings are used when present; otherwise the store is read, and
                        // that also fills the cache for later runs.
                        List<SKPermission> permissions = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                        MigrationConfig.PermisssionLevelMappings = permissions;

                        List<SKPeopleOrGroupInfo> usersAndGroups = PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                        MigrationConfig.PeopleOrGroupMappings = usersAndGroups;


                        // The session type follows the action: Restore gives RestoreWorkFlows,
                        // anything else gives CopyWorkFlows.
                        MigrationConfig.InitializeReport(ActionType == ActionType.Restore ? MigrationSessionType.RestoreWorkFlows : MigrationSessionType.CopyWorkFlows);
                        // The report is first saved with SaveMode.Add; the finally block saves it
                        // again with SaveMode.Update.
                        await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Add, ControlType = SharePointSiteObject.WorkFlow });
                        await SetRootSiteUrl();
                        // The listener is started before the migrator runs and keeps working in
                        // the background until it is awaited below.
                        BlockingCollectionHandle = Task.Run(() =>
                        {
                            StartListening();
                        });
                        // The migrator is disposed before adding is marked finished and the
                        // listener is awaited.
                        using (ISKWorkFlowMigrator skMigrator = MigrationBaseFactory.GetInstance<ISKWorkFlowMigrator>())
                        {

                            await skMigrator.StartWorkflowMigration(
                                    SourceWorkflowExplorer.SelectedItems.Cast<SKWorkFlow>().ToList(), SourceConnection.SiteUrl, TargetConnection.SiteUrl);
                        }

                        // Adding is marked finished before the listener task is awaited, the same
                        // order both catch blocks keep.
                        MigrationConfig.FinishAddItems();
                        await BlockingCollectionHandle;
                        SetMigrationStatusFromConfig();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // On cancellation the listener is still wound down the same way before logging.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("MigrateWorkflow: Opeartion Cancelled by User");
                // A user cancellation is recorded here as Failed.
                MigrationStatus = MigrationStatus.Failed;
                // The extra conversion runs only when the cancellation came from the
                // IsCancelledByBehaviour path.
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
                // Always runs: updates the saved report, refreshes the target list, publishes the
                // recent sessions update and resets IsTurbo.
                await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Update, ControlType = SharePointSiteObject.WorkFlow });
                NotifyMigrationCompleted();
                TargetWorkflowExplorer.RefreshCollection();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                // Passing true here and in MigrateWorkflow, against false for the post-check,
                // selects the dialog variant.
                ShowMigrationCompletionDialog(ActionType, true);
                IsTurbo = false;
            }
        }

        /// <summary>
        /// Migrates the selected workflows using the current ActionType, with none of
        /// CopyWorkflow's readiness guard, disk check or entry point override.
        /// </summary>
        public async Task MigrateWorkflow()
        {
            try
            {
                // Reads SourceWorkflowExplorer without a null check, unlike CopyWorkflow.
                if (SourceWorkflowExplorer.SelectedItems.Count > 0)
                {
                    PrepareForMigration();
                    // ActionType is not assigned here, so the value left by an earlier call is
                    // used.
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.SourceConnection = SourceConnection;
                    MigrationConfig.DestinationConnection = TargetConnection;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceWorkflowExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetWorkflowExplorer.WebId);
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;

                    List<SKPermission> permissions = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                    MigrationConfig.PermisssionLevelMappings = permissions;

                    List<SKPeopleOrGroupInfo> usersAndGroups = PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PeopleOrGroupMappings = usersAndGroups;


                    // Always reports CopyWorkFlows, whatever ActionType holds.
                    MigrationConfig.InitializeReport(MigrationSessionType.CopyWorkFlows);
                    await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Add, ControlType = SharePointSiteObject.WorkFlow });
                    await SetRootSiteUrl();
                    // The listener runs in the background while the migrator works, as in
                    // CopyWorkflow.
                    BlockingCollectionHandle = Task.Run(() => StartListening());
                    using (ISKWorkFlowMigrator skMigrator = MigrationBaseFactory.GetInstance<ISKWorkFlowMigrator>())
                    {

                        await skMigrator.StartWorkflowMigration(
                                SourceWorkflowExplorer.SelectedItems.Cast<SKWorkFlow>().ToList(), SourceConnection.SiteUrl, TargetConnection.SiteUrl);

                    }


                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    SetMigrationStatusFromConfig();
                }
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("MigrateWorkflow: Opeartion Cancelled by User");
                // Unlike CopyWorkflow, a user cancellation here is recorded as Cancelled.
                MigrationStatus = MigrationStatus.Cancelled;
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                // Other errors also wind down the listener before the exception is logged and the
                // status is set to Failed.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                // Same completion sequence as CopyWorkflow.
                await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Update, ControlType = SharePointSiteObject.WorkFlow });
                NotifyMigrationCompleted();
                TargetWorkflowExplorer.RefreshCollection();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType, true);
                IsTurbo = false;
            }
        }

        /// <summary>
        /// Compares the selected workflows with the target after migration, with
        /// IsAlreadyOpnedPopup stopping a second run from starting while one is active.
        /// </summary>
        public async Task StartPostCheckMigrationForWorkflows()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                // This early return is outside the try, so the finally block does not clear a flag
                // held by the run in progress.
                if (IsAlreadyOpnedPopup)
                    return;
                try
                {

                    // This runs before the selection check, so it happens even when nothing is
                    // selected.
                    PrepareForMigration();

                    // The flag is checked again here and set straight after, so only one
                    // post-check proceeds.
                    if (SourceWorkflowExplorer.SelectedItems.Count > 0 && !IsAlreadyOpnedPopup)
                    {
                        ActionType = ActionType.PostCheck;
                        // Set only when a run proceeds; the finally block clears it.
                        IsAlreadyOpnedPopup = true;
                        MigrationConfig.ActionType = ActionType;
                        MigrationConfig.SourceConnection = SourceConnection;
                        MigrationConfig.DestinationConnection = TargetConnection;
                        MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceWorkflowExplorer.WebId);
                        MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetWorkflowExplorer.WebId);
                        MigrationConfig.Template = MigrationTemplate;
                        MigrationConfig.CancellationToken = CancelSource.Token;
                        MigrationConfig.cts = CancelSource;

                        // Only people and group mappings are loaded; permission level mappings are
                        // not used by the post-check.
                        List<SKPeopleOrGroupInfo> usersAndGroups = PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                        MigrationConfig.PeopleOrGroupMappings = usersAndGroups;


                        // A separate session type, so the report is kept apart from copy sessions.
                        MigrationConfig.InitializeReport(MigrationSessionType.CheckPostMigrationdForWorkflow);
                        await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Add, ControlType = SharePointSiteObject.WorkFlow });
                        await SetRootSiteUrl();
                        BlockingCollectionHandle = Task.Run(() => StartListening());
                        // Uses the post-check migrator rather than the workflow copy migrator.
                        using (ISKWorkflowPostMigrator skMigrator = MigrationBaseFactory.GetInstance<ISKWorkflowPostMigrator>())
                        {

                            await skMigrator.StartWorkflowsPostCheck(
                                    SourceWorkflowExplorer.SelectedItems.Cast<SKWorkFlow>().ToList(), SourceConnection.SiteUrl, TargetConnection.SiteUrl);

                        }

                        MigrationConfig.FinishAddItems();
                        await BlockingCollectionHandle;
                        SetMigrationStatusFromConfig();
                    }
                }
                catch (Exception ex)
                {
                    // With no separate cancellation handler, an OperationCanceledException is
                    // caught here and recorded as Failed.
                    MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogException(ex);
                    MigrationStatus = MigrationStatus.Failed;
                }
                finally
                {
                    // Cleared first so a failure in the report or UI steps below cannot leave new
                    // post-checks blocked.
                    IsAlreadyOpnedPopup = false;
                    await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Update, ControlType = SharePointSiteObject.WorkFlow });
                    NotifyMigrationCompleted();
                    TargetWorkflowExplorer.RefreshCollection();
                    EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                    // false selects the post-check form of the completion dialog.
                    ShowMigrationCompletionDialog(ActionType, false);
                    IsTurbo = false;
                }
            }
        }


        #endregion


    }
}
