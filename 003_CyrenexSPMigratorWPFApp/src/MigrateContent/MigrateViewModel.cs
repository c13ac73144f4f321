/*
 * Builds the source and target explorer view models for whichever tab is selected, and runs a site
 * collection copy between the two resource explorers. LoadSourceContent and LoadDestinationContent
 * each clear their side through DisposeSourceExplorers or DisposeTargetExplorers, then create the
 * single explorer that matches SelectedTabIndex and subscribe handlers. Those handlers re-raise
 * the Can* guard properties so the view re-enables commands. MigrateSiteCollection reads both
 * resource explorers into MigrationConfig, runs a listener task beside the migrator, and waits for
 * that task before it sets the final status. Its finally block restores the connections'
 * RootSiteUrl values that this class overwrote, saves the Excel report and raises the completion
 * notices.
 */
#region Namespace Declares 

using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.SiteColumnExplorer;
using Cyrenex.SPMigrator.WPF.App.Controls.WorkflowExplorer;
using Cyrenex.SPMigrator.WPF.App.Messages;

#endregion



namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrateViewModel : MigrationBaseScreen, IHandle<SKMigrationTemplate>, IHandle<CloseDialogMessage>, IHandle<ExportToExcelMessage>, IHandle<StartPostCheckMigrationMessage>
    {

        #region methods 
              

        #region Source Methods 
        /// <summary>
        /// Rebuilds the source pane for the current tab, tearing down every source explorer first
        /// so that only the explorer for the visible tab holds subscriptions.
        /// </summary>
        private void LoadSourceContent()
        {
            // A running migration keeps its explorers: rebuilding them would replace the
            // SourceExplorer that MigrateSiteCollection reads selections from.
            if (MigrationStatus == MigrationStatus.Running || SourceConnection == null)
                return;

            // Tears down before the central admin check and provider creation, so handlers from
            // the previous tab are detached even when the new tab reuses the same explorer type.
            DisposeSourceExplorers();

            if (SourceConnection.IsCentralAdmin && SelectedTabIndex != 0)
            { 
                //Explorers other than resource explorer doesn't work on /sites
                //We are going to use the RootSiteUrl instead                
                    SourceConnection.RootSiteUrl = SourceConnection.SiteUrl;                
            }

            // The provider is created for every tab but only passed to the explorers for tabs 1 to
            // 7; the resource explorer in case 0 loads through its own delegate instead.
            ISPDataProvider spProvider = SPContentFactory(this.SourceConnection, SourceConnection.SiteUrl,MigrationBaseFactory);

            // Tabs 0 to 7 map to resources, content types, site columns, users, groups,
            // permissions, workflows and managed metadata; any other index leaves the source pane
            // empty after disposal.
            switch (SelectedTabIndex)
            {
                case 0:
                    // The resource explorer gets a loader delegate rather than the provider, so
                    // each expansion calls ResourceExplorerBase.LoadChildren against the
                    // connection as it stands at that moment.
                    SourceExplorer = new ResourceExplorerViewModel(this.MigrationBaseFactory, input => ResourceExplorerBase.LoadChildren(input, SourceConnection, true), sourceConnection.SiteUrl, EventAggregator, this.sourceConnection, ResourceExplorerType.Migration, ExplorerPosition.Source, ViewModelId)
                    {
                        AllowMultiResourceSelection = true
                    };
                    
                    // Resource explorer changes go to the shared ResourceExplorerEventReciever,
                    // which the target side also uses, so both panes drive the same command
                    // guards.
                    SourceExplorer.PropertyChanged += new PropertyChangedEventHandler(ResourceExplorerEventReciever);
                    
                    break;
                case 1:
                    // The null check means an explorer already held in this property is reused and
                    // is not subscribed a second time.
                    if (SourceContentTypeExplorer == null)
                    {
                        // Explorers for tabs 1 to 7 share the provider built above and are tagged
                        // ExplorerPosition.Source with this ViewModelId.
                        SourceContentTypeExplorer = new ContentTypeExplorerViewModel(this.MigrationBaseFactory, spProvider, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Source);
                        SourceContentTypeExplorer.PropertyChanged += new PropertyChangedEventHandler(SrcContentTypeExplorerEventReciever);
                    }
                    break;
                case 2:
                    if (SourceSiteColumnExplorer == null)
                    {
                        SourceSiteColumnExplorer = new SiteColumnExplorerViewModel(this.MigrationBaseFactory, spProvider, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Source);
                        SourceSiteColumnExplorer.PropertyChanged += new PropertyChangedEventHandler(SrcSiteColumnExplorerEventReciever);
                    }
                    break;
                case 3:
                    if (SourceUserExplorer == null)
                    {
                        // Cases 3, 4 and 5 all use SiteItemExplorerViewModel; only the
                        // SharePointSiteObject argument (Users, PermissionGroups, Permissions) and
                        // the handler differ.
                        SourceUserExplorer = new SiteItemExplorerViewModel(this.MigrationBaseFactory, spProvider, SharePointSiteObject.Users, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Source);
                        SourceUserExplorer.PropertyChanged += new PropertyChangedEventHandler(SrcUserExplorerEventReciever);
                    }
                    break;
                case 4:
                    if (SourceGroupExplorer == null)
                    {
                        SourceGroupExplorer = new SiteItemExplorerViewModel(this.MigrationBaseFactory, spProvider, SharePointSiteObject.PermissionGroups, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Source);
                        SourceGroupExplorer.PropertyChanged += new PropertyChangedEventHandler(SrcGroupExplorerEventReciever);
                    }
                    break;
                case 5:
                    if (SourcePermissionExplorer == null)
                    {
                        SourcePermissionExplorer = new SiteItemExplorerViewModel(this.MigrationBaseFactory, spProvider, SharePointSiteObject.Permissions, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Source);
                        SourcePermissionExplorer.PropertyChanged += new PropertyChangedEventHandler(SrcPermissionExplorerReciever);
                    }
                    break;

                case 6:
                    if (SourceWorkflowExplorer == null)
                    {
                        SourceWorkflowExplorer = new WorkflowExplorerViewModel(this.MigrationBaseFactory, spProvider, SharePointSiteObject.Workflows, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Source);
                        SourceWorkflowExplorer.PropertyChanged += new PropertyChangedEventHandler(SrcWorkflowExplorerEventReciever);
                    }
                    break;
                case 7:
                    if (SourceManagedMetadataExplorer == null)
                    {
                        SourceManagedMetadataExplorer = new ManagedMetadataExplorerViewModel(this.MigrationBaseFactory,
                            spProvider, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Source);
                        // Managed metadata explorers report selection through ItemsSelected rather
                        // than PropertyChanged, so the copy guard is refreshed from that event.
                        SourceManagedMetadataExplorer.ItemsSelected += new EventHandler<EventArgs>(SrcMetaDataExplorerEventReciever);
                        // The source metadata explorer is wired to the same PropertyChanged
                        // handler as the target one, so property changes on either side refresh
                        // CanImportManagedMetaData.
                        SourceManagedMetadataExplorer.PropertyChanged += TargetManagedMetadataExplorer_PropertyChanged;
                    }
                    break;

            }
        }


        /// <summary>
        /// Re-raises the workflow copy guard and the template menu guard so Caliburn re-evaluates
        /// whether those actions are enabled after the explorer's state changes.
        /// </summary>
        private void SrcWorkflowExplorerEventReciever(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanCopyWorkflow);
            NotifyOfPropertyChange(() => CanShowTemplateMenu);
            
        }

        /// <summary>
        /// Runs on ItemsSelected from either metadata explorer, refreshing the copy guard and the
        /// template menu guard.
        /// </summary>
        private void SrcMetaDataExplorerEventReciever(object sender, EventArgs e)
        {
            NotifyOfPropertyChange(() => CanCopyManagedMetaData);
            NotifyOfPropertyChange(() => CanShowTemplateMenu);
        }
        #endregion Source Methods


        #region Target Methods

        /// <summary>
        /// Mirrors LoadSourceContent for the destination pane, with one extra check on the target's
        /// SharePoint version.
        /// </summary>
        private void LoadDestinationContent()
        {
            if (MigrationStatus == MigrationStatus.Running || TargetConnection == null)
                return;

          // A SharePoint 2007 target stops here, before DisposeTargetExplorers runs, so the
          // explorers already loaded for the target stay in place while the conflict dialog is
          // shown.
          if (TargetConnection.SPVersion == SharePointVersion.Sharepoint2007)
            {
                ShowTarget2007ConflictDialog();
                return;
            }

            DisposeTargetExplorers();

            // The RootSiteUrl change is written into the connection object itself and stays there;
            // the finally block of MigrateSiteCollection is where it gets restored from
            // TargetConnectionExplorer.
            if (TargetConnection.IsCentralAdmin && SelectedTabIndex != 0)
            {
                //Explorers other than resource explorer doesn't work on /sites
                //We are going to use the RootSiteUrl instead                
                TargetConnection.RootSiteUrl = TargetConnection.SiteUrl;
            }

                // Built from TargetConnection after the central admin adjustment, so explorers for
                // tabs 1 to 7 see the overwritten RootSiteUrl.
                ISPDataProvider spProvider = SPContentFactory(this.TargetConnection, TargetConnection.SiteUrl, MigrationBaseFactory);
            switch (SelectedTabIndex)
            {
                case 0:
                    // Unlike the source resource explorer, multi-resource selection is not enabled
                    // here; MigrateSiteCollection only reads ActiveParent from this explorer.
                    TargetExplorer = new ResourceExplorerViewModel(this.MigrationBaseFactory, input => ResourceExplorerBase.LoadChildren(input, targetConnection, true), targetConnection.SiteUrl, EventAggregator, this.targetConnection, ResourceExplorerType.Migration, ExplorerPosition.Destination, ViewModelId);
                    TargetExplorer.PropertyChanged += new PropertyChangedEventHandler(ResourceExplorerEventReciever);
                    break;
                case 1:
                    if (TargetContentTypeExplorer == null)
                    {
                        TargetContentTypeExplorer = new ContentTypeExplorerViewModel(this.MigrationBaseFactory, spProvider, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Destination);
                        // Target explorers reuse the Src* handlers, so a change on either side
                        // raises the same guard properties.
                        TargetContentTypeExplorer.PropertyChanged += new PropertyChangedEventHandler(SrcContentTypeExplorerEventReciever);
                    }
                    break;
                case 2:
                    if (TargetSiteColumnExplorer == null)
                    {
                        TargetSiteColumnExplorer = new SiteColumnExplorerViewModel(this.MigrationBaseFactory, spProvider, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Destination);
                        TargetSiteColumnExplorer.PropertyChanged += new PropertyChangedEventHandler(SrcSiteColumnExplorerEventReciever);
                    }
                    break;
                case 3:
                    if (TargetUserExplorer == null)
                    {
                        TargetUserExplorer = new SiteItemExplorerViewModel(this.MigrationBaseFactory, spProvider, SharePointSiteObject.Users, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Destination);
                        TargetUserExplorer.PropertyChanged += new PropertyChangedEventHandler(SrcUserExplorerEventReciever);
                    }
                    break;
                case 4:
                    if (TargetGroupExplorer == null)
                    {
                        TargetGroupExplorer = new SiteItemExplorerViewModel(this.MigrationBaseFactory, spProvider, SharePointSiteObject.PermissionGroups, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Destination);
                        TargetGroupExplorer.PropertyChanged += new PropertyChangedEventHandler(SrcGroupExplorerEventReciever);
                    }
                    break;
                case 5:
                    if (TargetPermissionExplorer == null)
                    {
                        TargetPermissionExplorer = new SiteItemExplorerViewModel(this.MigrationBaseFactory, spProvider, SharePointSiteObject.Permissions, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Destination);
                        TargetPermissionExplorer.PropertyChanged += new PropertyChangedEventHandler(SrcPermissionExplorerReciever);
                    }
                    break;
                case 6:
                    if (TargetWorkflowExplorer == null)
                    {
                        TargetWorkflowExplorer = new WorkflowExplorerViewModel(this.MigrationBaseFactory, spProvider, SharePointSiteObject.Workflows, this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Destination);
                        TargetWorkflowExplorer.PropertyChanged += new PropertyChangedEventHandler(SrcWorkflowExplorerEventReciever);
                    }
                    break;
                case 7:
                    if (TargetManagedMetadataExplorer == null)
                    {
                        TargetManagedMetadataExplorer = new ManagedMetadataExplorerViewModel(this.MigrationBaseFactory,
                              spProvider,  this.DialogManager, EventAggregator, this.ViewModelId, ExplorerPosition.Destination);
                        TargetManagedMetadataExplorer.ItemsSelected += new EventHandler<EventArgs>(SrcMetaDataExplorerEventReciever);
                        TargetManagedMetadataExplorer.PropertyChanged += TargetManagedMetadataExplorer_PropertyChanged;
                    }
                    break;
            }
        }  


        /// <summary>
        /// Handles PropertyChanged from both metadata explorers and only refreshes the import
        /// guard; the copy and menu guards come from ItemsSelected instead.
        /// </summary>
        private void TargetManagedMetadataExplorer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanImportManagedMetaData);
        }

        #endregion Target Methods


        #region Explorer methods

        /// <summary>
        /// Detaches every source explorer from its handlers and clears the property, so an explorer
        /// that is no longer shown cannot raise guard changes on this view model.
        /// </summary>
        private void DisposeSourceExplorers()
        {
            if (SourceExplorer != null)
            {
                // Removing with a newly built delegate works because delegates compare equal when
                // they point to the same method on the same target.
                SourceExplorer.PropertyChanged -= new PropertyChangedEventHandler(ResourceExplorerEventReciever);
                SourceExplorer = null;
            }                       

                        
            // Each block removes the same handler that LoadSourceContent attached for that
            // explorer; a new explorer type needs a matching pair in both methods.
            if (SourceContentTypeExplorer != null)
            {
                SourceContentTypeExplorer.PropertyChanged -= new PropertyChangedEventHandler(SrcContentTypeExplorerEventReciever);
                SourceContentTypeExplorer = null;
            }

            if (SourceSiteColumnExplorer != null)
            {
                SourceSiteColumnExplorer.PropertyChanged -= new PropertyChangedEventHandler(SrcSiteColumnExplorerEventReciever);
                SourceSiteColumnExplorer = null;
            }
            if (SourceGroupExplorer != null)
            {
                SourceGroupExplorer.PropertyChanged -= new PropertyChangedEventHandler(SrcGroupExplorerEventReciever);
                SourceGroupExplorer = null;
            }
            if (SourcePermissionExplorer != null)
            {
                SourcePermissionExplorer.PropertyChanged -= new PropertyChangedEventHandler(SrcPermissionExplorerReciever);
                SourcePermissionExplorer = null;
            }
            if (SourceUserExplorer != null)
            {
                SourceUserExplorer.PropertyChanged -= new PropertyChangedEventHandler(SrcUserExplorerEventReciever);
                SourceUserExplorer = null;
            }
            if (SourceWorkflowExplorer != null)
            {
                SourceWorkflowExplorer.PropertyChanged -= new PropertyChangedEventHandler(SrcWorkflowExplorerEventReciever);
                SourceWorkflowExplorer = null;
            }
            if (SourceManagedMetadataExplorer != null)
            {
                // Both subscriptions made in case 7 are removed, ItemsSelected and
                // PropertyChanged, before the reference is cleared.
                SourceManagedMetadataExplorer.ItemsSelected -= new EventHandler<EventArgs>(SrcMetaDataExplorerEventReciever);
                SourceManagedMetadataExplorer.PropertyChanged -= TargetManagedMetadataExplorer_PropertyChanged;
                SourceManagedMetadataExplorer = null;
            }
        }

        /// <summary>
        /// Target counterpart of DisposeSourceExplorers; it runs only when LoadDestinationContent
        /// gets past the running and 2007 checks.
        /// </summary>
        private void DisposeTargetExplorers()
        {
            if (TargetExplorer != null)
            {
                TargetExplorer.PropertyChanged -= new PropertyChangedEventHandler(ResourceExplorerEventReciever);
                TargetExplorer = null;
            }

            if (TargetContentTypeExplorer != null)
            {
                TargetContentTypeExplorer.PropertyChanged -= new PropertyChangedEventHandler(SrcContentTypeExplorerEventReciever);
                TargetContentTypeExplorer = null;
            }

            if (TargetSiteColumnExplorer != null)
            {
                TargetSiteColumnExplorer.PropertyChanged -= new PropertyChangedEventHandler(SrcSiteColumnExplorerEventReciever);
                TargetSiteColumnExplorer = null;
            }
            if (TargetGroupExplorer != null)
            {
                TargetGroupExplorer.PropertyChanged -= new PropertyChangedEventHandler(SrcGroupExplorerEventReciever);
                TargetGroupExplorer = null;
            }
            if (TargetPermissionExplorer != null)
            {
                TargetPermissionExplorer.PropertyChanged -= new PropertyChangedEventHandler(SrcPermissionExplorerReciever);
                TargetPermissionExplorer = null;
            }
            if (TargetUserExplorer != null)
            {
                TargetUserExplorer.PropertyChanged -= new PropertyChangedEventHandler(SrcUserExplorerEventReciever);
                TargetUserExplorer = null;
            }
            if (TargetWorkflowExplorer != null)
            {
                TargetWorkflowExplorer.PropertyChanged -= new PropertyChangedEventHandler(SrcWorkflowExplorerEventReciever);
                TargetWorkflowExplorer = null;
            }
            if (TargetManagedMetadataExplorer != null)
            {
                TargetManagedMetadataExplorer.ItemsSelected -= new EventHandler<EventArgs>(SrcMetaDataExplorerEventReciever);
                TargetManagedMetadataExplorer.PropertyChanged -= TargetManagedMetadataExplorer_PropertyChanged;
                TargetManagedMetadataExplorer = null;
            }
        }

        /// <summary>
        /// Copies the selected source site collections under the target explorer's ActiveParent,
        /// streaming progress to a listener task and producing a serialized report before the copy
        /// and an Excel report afterwards.
        /// </summary>
        private async Task MigrateSiteCollection()
        {
            try
            {
                // With nothing selected the try body is skipped, but the finally block still runs:
                // it restores RootSiteUrl, writes the Excel report, refreshes the target and shows
                // the completion dialog.
                if (this.SourceExplorer.SelectedResources.Count > 0)
                {
                    PrepareForMigration();
                    ActionType = ActionType.TransferSiteCollection;
                    this.MigrationConfig.ActionType = this.ActionType;
                    this.MigrationConfig.CurrentSourceWeb = new SKWebInfo(this.SourceExplorer.SiteUrl.EndsWith("/") ? this.SourceExplorer.SiteUrl : this.SourceExplorer.SiteUrl + "/", this.SourceExplorer.SiteName, this.SourceExplorer.WebId);
                    this.MigrationConfig.CurrentDestinationWeb = new SKWebInfo(this.TargetExplorer.SiteUrl.EndsWith("/") ? this.TargetExplorer.SiteUrl : this.TargetExplorer.SiteUrl + "/", this.TargetExplorer.SiteName, this.TargetExplorer.WebId);
                    this.MigrationConfig.Template = this.MigrationTemplate;
                    this.MigrationConfig.SiteTemplateMappings = SiteTemplateMappings;
                    // The token and its source go on the config together, so the migrator can both
                    // observe cancellation and trigger it.
                    this.MigrationConfig.CancellationToken = CancelSource.Token;
                    this.MigrationConfig.cts = CancelSource; 
                    // People and group mappings are always loaded from saved data, whereas
                    // permission level mappings prefer the in-memory PermisssionLevelMappings and
                    // fall back to the saved ones only when that is null.
                    this.MigrationConfig.PeopleOrGroupMappings = await GetSavedPeopleOrGroupMappings();
                    this.MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings != null
                        ? PermisssionLevelMappings : await GetSavedPermissionLevelMappings();
                    // The config's connections are pointed at the chosen webs with their
                    // slash-terminated URLs; the finally block resets SourceConnection and
                    // TargetConnection from the connection explorers.
                    this.MigrationConfig.SourceConnection.RootSiteUrl = this.MigrationConfig.CurrentSourceWeb.SiteUrl;
                    this.MigrationConfig.DestinationConnection.RootSiteUrl = this.MigrationConfig.CurrentDestinationWeb.SiteUrl;
                    // The report must exist before the first GenerateReport call below, and before
                    // any path that calls FinishAddItems.
                    this.MigrationConfig.InitializeReport(MigrationSessionType.SiteCopy);
                   
                    // This first save uses Serialization before any copy starts; the Excel save
                    // happens only in the finally block.
                    await GenerateReport(new SKModels.Events.MigrationReportSaveEventArgs
                    {
                        Report = this.MigrationConfig.Report,
                        SaveMode = SaveMode.Serialization,
                        ControlType = SharePointSiteObject.SiteCollection
                    });


                    // The migrator is disposed when this block ends, which is before
                    // FinishAddItems and the wait on the listener.
                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKSiteCollectionMigrator>())
                    {
                        // StartListening runs on the thread pool while the migrator works; the
                        // handle is stored so the success path and both catch blocks can await it.
                        BlockingCollectionHandle = Task.Run(StartListening);
                        // The personal-site path passes every selected resource, while the else
                        // branch passes only First(); with three site collections selected and no
                        // personal-site option, only the first is copied.
                        if (_siteCopyOptionsDialog.CanProceedCopyForMysites)
                        {
                            if(_siteCopyOptionsDialog.ListCopyOption.CanMigrateODBAsSubsite)                          
                                await skMigrator.MigrateOneDriveSitesAsSubSites(SourceExplorer.SelectedResources.Select(r => r.Resource).ToList(), TargetExplorer.ActiveParent.Resource);
                            else            
                                await skMigrator.MigratePersonalSiteCollections(SourceExplorer.SelectedResources.Select(r => r.Resource).ToList(), TargetExplorer.ActiveParent.Resource);
                        }
                        else
                            await skMigrator.StartSiteCollectionMigration(SourceExplorer.SelectedResources.Select(r => r.Resource).ToList().First(), TargetExplorer.ActiveParent.Resource);

                    }


                    // FinishAddItems comes before the await on the listener in this path and in
                    // both catch blocks; keep that order whenever a path changes.
                    this.MigrationConfig.FinishAddItems();
                    await BlockingCollectionHandle;
                    // The final status is taken from the config only on success; the catch blocks
                    // set Cancelled or Failed directly.
                    SetMigrationStatusFromConfig();
                }
            }
            catch (OperationCanceledException)
            {
                // The listener is still closed and awaited on cancellation so no background task
                // is left running before the status changes.
                this.MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                this.MigrationConfig.Logger.LogError("MigrateSiteCollection: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
                // Started entries are converted to cancelled only when the cancellation came from
                // IsCancelledByBehaviour, not on every cancel.
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                // Any other failure gets the same listener shutdown, is logged with its exception
                // and marks the session Failed.
                this.MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                this.MigrationConfig.Logger.LogException(ex, "");
                MigrationStatus = MigrationStatus.Failed;
            }
            finally
            {
                // Undoes the RootSiteUrl changes made here and by the central admin branches,
                // taking the values from the connection explorers' connections.
                SourceConnection.RootSiteUrl = SourceConnectionExplorer.Connection.RootSiteUrl;
                TargetConnection.RootSiteUrl = TargetConnectionExplorer.Connection.RootSiteUrl;
                // The Excel report is written on success, cancel and failure alike, from the same
                // Report object that was serialized before the copy.
                await GenerateReport(new SKModels.Events.MigrationReportSaveEventArgs
                {
                    Report = this.MigrationConfig.Report,
                    SaveMode = SaveMode.Excel,
                    ControlType = SharePointSiteObject.SiteCollection
                });
                NotifyMigrationCompleted();
                // Refreshes the target explorer on every exit, including the path where nothing
                // was selected, so the pane shows the result of the copy.
                TargetExplorer.RefreshCollection();
                // Publishing UpdateRecentSessions on a background thread lets subscribers refresh
                // their session lists without blocking this method.
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType.TransferSiteCollection, false);
                // Turbo mode is switched off after every run, so it has to be chosen again before
                // the next copy.
                IsTurbo = false;
            }
        }

        #endregion Explorer methods



        #endregion methods
    }
}
