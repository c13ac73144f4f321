/*
 * Runs three long operations for the migrate screen: a workflow precheck, a managed metadata
 * (taxonomy) migration and a managed metadata precheck. All three follow one sequence. They call
 * PrepareForMigration, fill the shared MigrationConfig with connections, webs, template,
 * cancellation and mappings, and initialize its report. They then set the root site URL and start
 * StartListening on a background task held in BlockingCollectionHandle. Next they run a migrator
 * taken from MigrationBaseFactory, call FinishAddItems, await the listener and read the status
 * back from the config. The two precheck methods share the IsAlreadyOpnedPopup flag to refuse a
 * second run while one is open. Every path ends by writing a Return report, notifying completion
 * and showing the completion dialog.
 */
#region Namespace

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.WorkflowExplorer;
using Cyrenex.SPMigrator.WPF.App.Messages;

#endregion

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrateViewModel : MigrationBaseScreen, IHandle<SKMigrationTemplate>, IHandle<CloseDialogMessage>,
        IHandle<ExportToExcelMessage>, IHandle<StartPostCheckMigrationMessage>
    {
        #region Methods

        /// <summary>
        /// Prechecks the workflows selected in the source workflow explorer against the target
        /// site. It reports progress through MigrationConfig and finishes with a completion dialog.
        /// </summary>
        public async Task StartPreCheckMigrationForWorkflows()
        {
            // When the disk-space check returns false, the method does nothing at all: no report,
            // no dialog and no reset of IsTurbo, because the try/finally sits inside this block.
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                // Re-entry guard: a precheck that is already running keeps the flag set until its
                // finally block clears it, so a second call returns here without side effects.
                if (IsAlreadyOpnedPopup)
                    return;
                try
                {
                    PrepareForMigration();
                    // The finally block still runs when this condition is false. Every call that
                    // passes the disk check with no precheck open therefore ends with a Return
                    // report and a completion dialog, even if nothing was prechecked.
                    if (sourceWorkflowExplorer.SelectedItems.Count > 0 && !IsAlreadyOpnedPopup)
                    {
                        // ActionType is set only inside this branch, so the completion dialog in
                        // the finally block shows whatever ActionType held before when nothing was
                        // selected.
                        ActionType = ActionType.Precheck;
                        IsAlreadyOpnedPopup = true;
                        MigrationConfig.ActionType = ActionType;
                        MigrationConfig.SourceConnection = SourceConnection;
                        MigrationConfig.DestinationConnection = TargetConnection;
                        // The web identity pairs each connection's URL and name with the WebId
                        // currently shown in the matching workflow explorer, so the explorers must
                        // already be showing a site.
                        MigrationConfig.CurrentSourceWeb = new SKWebInfo(this.SourceConnection.SiteUrl, this.SourceConnection.SiteName, this.SourceWorkflowExplorer.WebId);
                        MigrationConfig.CurrentDestinationWeb = new SKWebInfo(this.TargetConnection.SiteUrl, this.TargetConnection.SiteName, this.TargetWorkflowExplorer.WebId);
                        MigrationConfig.Template = this.MigrationTemplate;

                        // The config receives both the token and its source, so code that only
                        // sees MigrationConfig can observe and trigger cancellation of this run.
                        MigrationConfig.CancellationToken = CancelSource.Token;
                        MigrationConfig.cts = CancelSource;
                        // A mapping already held by the view model wins; the saved mappings are
                        // loaded only when none has been set.
                        MigrationConfig.PeopleOrGroupMappings = this.PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();

                        MigrationConfig.InitializeReport(MigrationSessionType.Workflow);

                        // The Start report is written before the listener task exists, so it does
                        // not depend on the listener running.
                        await GenerateReport(new MigrationReportSaveEventArgs()
                        {
                            Report = MigrationConfig.Report,
                            SaveMode = Cyrenex.SPMigrator.SKModels.SaveMode.Start,
                            ControlType = SharePointSiteObject.List
                        });

                        await SetRootSiteUrl();

                        // The listener runs on a thread-pool task for the whole migrator call; its
                        // task is kept in BlockingCollectionHandle so every exit path can await
                        // it.
                        BlockingCollectionHandle = Task.Run(this.StartListening);
                        using (var skMigrator = MigrationBaseFactory.GetInstance<ISKWorkflowPreMigrator>())
                        {
                            // Cast throws InvalidCastException if any selected item is not an
                            // SKWorkFlow; that lands in the catch below and marks the run Failed.
                            await skMigrator.StartWorkflowsPreCheck(sourceWorkflowExplorer.SelectedItems.Cast<SKWorkFlow>().ToList(),
                                this.SourceConnection.SiteUrl, this.TargetConnection.SiteUrl);
                        }

                        // The config is told that adding has finished before the listener task is
                        // awaited, and the status is read from the config only after that task
                        // ends.
                        MigrationConfig.FinishAddItems();

                        await BlockingCollectionHandle;
                        SetMigrationStatusFromConfig();
                    }
                }
                catch (Exception ex)
                {
                    // OperationCanceledException derives from Exception, so in this method a user
                    // cancellation is also recorded as Failed rather than Cancelled.
                    MigrationConfig.FinishAddItems();

                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogException(ex, "");
                    this.MigrationStatus = MigrationStatus.Failed;
                }
                finally
                {
                    // Clearing the flag first lets a new precheck start even if the report or
                    // dialog steps below throw.
                    IsAlreadyOpnedPopup = false;

                    // The Return report closes the report opened with SaveMode.Start, and is
                    // written on success, failure and the no-selection path alike.
                    await GenerateReport(new MigrationReportSaveEventArgs()
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = Cyrenex.SPMigrator.SKModels.SaveMode.Return,
                        ControlType = SharePointSiteObject.List
                    });

                    this.NotifyMigrationCompleted();
                    TargetWorkflowExplorer.RefreshCollection();
                    // Publishing on a background thread tells listeners to refresh recent sessions
                    // without waiting on them.
                    EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                    this.ShowMigrationCompletionDialog(ActionType, false);
                    IsTurbo = false;
                }
            }
        }

        #region MetaData Migration

        /// <summary>
        /// Migrates the selected term groups, term sets or terms to the target term store. Unlike
        /// the prechecks, it has no disk-space check and no IsAlreadyOpnedPopup guard, and it
        /// reports cancellation separately from failure.
        /// </summary>
        private async Task MigrateMetaData()
        {
            try
            {
                this.PrepareForMigration();
                // The target explorer is checked for null here only; the finally block calls
                // RefreshCollection on it regardless.
                if (SourceManagedMetadataExplorer.SelectedItems.Count > 0 && TargetManagedMetadataExplorer != null)  /*The condition will be true only if the user choose a Term or TermSet or TermGroup*/
                {
                    ActionType = ActionType.Migrate;
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(this.SourceConnection.SiteUrl, this.SourceConnection.SiteName, this.SourceManagedMetadataExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(this.TargetConnection.SiteUrl, this.TargetConnection.SiteName, this.TargetManagedMetadataExplorer.WebId);
                    MigrationConfig.Template = MigrationTemplate;

                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    // Besides people/group mappings, migration also supplies permission-level and
                    // site-template mappings; the site-template fallback is loaded synchronously.
                    MigrationConfig.PeopleOrGroupMappings = this.PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = this.PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                    MigrationConfig.SiteTemplateMappings = this.SiteTemplateMappings ?? this.GetSavedSiteTemplateMappings();

                    MigrationConfig.InitializeReport(MigrationSessionType.ManagedMetadata);

                    await SetRootSiteUrl();

                    // The listener is started before the term stores are mapped, so a mapping
                    // error is handled by the catch blocks that await it.
                    BlockingCollectionHandle = Task.Run(this.StartListening);

                    // Only the first entry of ManagedDataGroupSet is used as the term store on
                    // each side.
                    var sourceTermStore = AutoMapperExtensions.MapTo<SKTermStore>(this.SourceManagedMetadataExplorer.ManagedDataGroupSet[
                        0]);
                    if (sourceTermStore.TermGroups != null)
                    {
                        foreach (var item in sourceTermStore.TermGroups)
                        {
                            // Each group of the mapped store gets an empty TermSets list, so the
                            // migrator receives the store's groups without their term sets; the
                            // items to copy are passed separately below.
                            item.TermSets = new List<SKTermSet>();
                        }
                    }
                    var destTermStore = AutoMapperExtensions.MapTo<SKTermStore>(this.TargetManagedMetadataExplorer.ManagedDataGroupSet[0]);
                    if (destTermStore.TermGroups != null)
                    {
                        foreach (var item in destTermStore.TermGroups)
                        {
                            item.TermSets = new List<SKTermSet>();
                        }
                    }

                    // The branch is chosen by the exact runtime type of the first selected item: a
                    // subclass, an empty selection or any other type matches no branch. In that
                    // case no migrator call is made but the run still completes normally.
                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKTaxonomyMigrator>())
                    {
                        if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTermGroup))
                        {
                            await GenerateReport(new MigrationReportSaveEventArgs
                            {
                                Report = MigrationConfig.Report,
                                SaveMode = Cyrenex.SPMigrator.SKModels.SaveMode.Start,
                                ControlType = SharePointSiteObject.MetaDataTermGroup
                            });
                            // Every selected item is cast to MetaDataTermGroup, so a mixed
                            // selection throws InvalidCastException and ends the run as Failed.
                            await skMigrator.StartTermGroupsMigration(this.SourceManagedMetadataExplorer.SelectedItems.Select(t => (MetaDataTermGroup)t)
                                .Select(t => t.MapTo<SKTermGroup>()).ToList(),sourceTermStore, destTermStore);
                        }
                        else if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTermSet))
                        {
                            // This loop works on the explorer's own TermSetGroups objects, not on
                            // mapped copies. It gives each term set an empty Terms bag before the
                            // term sets are migrated, and those objects stay changed after the
                            // run.
                            foreach (var item in this.SourceManagedMetadataExplorer.TermSetGroups)
                            {
                                foreach (SKTermSet subItem in item.TermSets)
                                {
                                    subItem.Terms = new ConcurrentBag<SKTerm>();
                                }
                            }
                            await GenerateReport(new MigrationReportSaveEventArgs
                            {
                                Report = MigrationConfig.Report,
                                SaveMode = Cyrenex.SPMigrator.SKModels.SaveMode.Start,
                                ControlType = SharePointSiteObject.MetaDataTermSet
                            });
                            // Term sets are taken from TermSetGroups rather than SelectedItems,
                            // and the target is the term group currently shown in the target
                            // explorer.
                            await skMigrator.StartTermSetsMigration(this.SourceManagedMetadataExplorer.TermSetGroups.ToList(), this.TargetManagedMetadataExplorer.CurrentTermGroup.MapTo<SKTermGroup>(), sourceTermStore, destTermStore);
                        }
                        else if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTerm))
                        {
                            await GenerateReport(new MigrationReportSaveEventArgs
                            {
                                Report = MigrationConfig.Report,
                                SaveMode = Cyrenex.SPMigrator.SKModels.SaveMode.Start,
                                ControlType = SharePointSiteObject.MetaDataTerm
                            });
                            // Terms are converted with the as operator, so a non-term item becomes
                            // null before conversion. The target is the term set currently shown
                            // in the target explorer.
                            await skMigrator.StartTermMigration(this.SourceManagedMetadataExplorer.SelectedItems
                                .Select(t => AutoMapperBootstrapper.ConvertMetaDataTermToSKTerm(t as MetaDataTerm)).ToList(),
                                AutoMapperBootstrapper.ConvertMetaDataTermSetToSKTermSet(this.TargetManagedMetadataExplorer.CurrentTermSet), sourceTermStore, destTermStore);
                        }

                    }

                    // Reached only when the migrator call returns; the status is derived from what
                    // the listener recorded in the config.
                    MigrationConfig.FinishAddItems();

                    await BlockingCollectionHandle;
                    SetMigrationStatusFromConfig();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation still ends adding and drains the listener before the status is set
                // to Cancelled.
                MigrationConfig.FinishAddItems();

                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("MigrateMetaData: Operation Cancelled by User");
                this.MigrationStatus = MigrationStatus.Cancelled;
                // CnvrtStartedToCancel runs only when IsCancelledByBehaviour is set.
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();
            }
            catch (Exception e)
            {
                // Any other exception is logged with its stack through the config's logger, and
                // the run is marked Failed after the listener has finished.
                MigrationConfig.FinishAddItems();

                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(e, "");
                this.MigrationStatus = MigrationStatus.Failed;

            }
            finally
            {
                // No ControlType is set on this Return report, unlike the workflow precheck.
                await GenerateReport(new MigrationReportSaveEventArgs()
                {
                    Report = MigrationConfig.Report,
                    SaveMode = Cyrenex.SPMigrator.SKModels.SaveMode.Return
                });

                this.NotifyMigrationCompleted();
                // The target explorer is refreshed on every exit so it shows whatever was written
                // before success, failure or cancellation.
                TargetManagedMetadataExplorer.RefreshCollection();
                this.ShowMigrationCompletionDialog(ActionType, false);
                IsTurbo = false;
            }
        }

        /// <summary>
        /// Precheck Copymanaged metadata to destination
        /// </summary>
        public async Task PreCheckCopyManagedMetadata()
        {
            // Prechecks copying the selected managed metadata to the target, through the taxonomy
            // pre-migrator, using the same branch selection as MigrateMetaData.
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                if (IsAlreadyOpnedPopup)
                    return;
                try
                {
                    // ActionType is set before PrepareForMigration and before the selection test,
                    // so the completion dialog shows Precheck even when nothing was selected.
                    ActionType = ActionType.Precheck;
                    this.PrepareForMigration();
                    // The popup flag is tested again after PrepareForMigration; the early return
                    // above already covers the common case.
                    if (SourceManagedMetadataExplorer.SelectedItems.Count > 0 && TargetManagedMetadataExplorer != null  /*The condition will be true only if the user choose a Term or TermSet or TermGroup*/
                        && !IsAlreadyOpnedPopup)
                    {
                        IsAlreadyOpnedPopup = true;
                        MigrationConfig.ActionType = ActionType;
                        MigrationConfig.CurrentSourceWeb = new SKWebInfo(this.SourceConnection.SiteUrl, this.SourceConnection.SiteName, this.SourceManagedMetadataExplorer.WebId);
                        MigrationConfig.CurrentDestinationWeb = new SKWebInfo(this.TargetConnection.SiteUrl, this.TargetConnection.SiteName, this.TargetManagedMetadataExplorer.WebId);
                        MigrationConfig.Template = MigrationTemplate;

                        MigrationConfig.CancellationToken = CancelSource.Token;
                        MigrationConfig.cts = CancelSource;
                        MigrationConfig.PeopleOrGroupMappings = this.PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                        MigrationConfig.PermisssionLevelMappings = this.PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                        MigrationConfig.InitializeReport(MigrationSessionType.Workflow);
                        await SetRootSiteUrl();

                        BlockingCollectionHandle = Task.Run(this.StartListening);
                        // The term stores are trimmed the same way as in MigrateMetaData: the
                        // groups are kept and their term sets emptied.
                        var sourceTermStore = AutoMapperExtensions.MapTo<SKTermStore>(this.SourceManagedMetadataExplorer.ManagedDataGroupSet[
                            0]);
                        if (sourceTermStore.TermGroups != null)
                        {
                            foreach (var item in sourceTermStore.TermGroups)
                            {
                                item.TermSets = new List<SKTermSet>();
                            }
                        }
                        var destTermStore = AutoMapperExtensions.MapTo<SKTermStore>(this.TargetManagedMetadataExplorer.ManagedDataGroupSet[0]);
                        if (destTermStore.TermGroups != null)
                        {
                            foreach (var item in destTermStore.TermGroups)
                            {
                                item.TermSets = new List<SKTermSet>();
                            }
                        }
                        // The pre-migrator is disposed when its check returns or throws, before
                        // the listener is drained.
                        using (var skMigrator = MigrationBaseFactory.GetInstance<ISKTaxonomyPreMigrator>())
                        {
                            if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTermGroup))
                            {
                                await GenerateReport(new MigrationReportSaveEventArgs
                                {
                                    Report = MigrationConfig.Report,
                                    SaveMode = Cyrenex.SPMigrator.SKModels.SaveMode.Start,
                                    ControlType = SharePointSiteObject.MetaDataTermGroup
                                });
                                await skMigrator.StartTermGroupPreMigrationCheck(this.SourceManagedMetadataExplorer.SelectedItems
                                    .Select(t => (MetaDataTermGroup)t)
                                    .Select(t => t.MapTo<SKTermGroup>()).ToList(),sourceTermStore,destTermStore);
                            }
                            else if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTermSet))
                            {
                                await GenerateReport(new MigrationReportSaveEventArgs
                                {
                                    Report = MigrationConfig.Report,
                                    SaveMode = Cyrenex.SPMigrator.SKModels.SaveMode.Start,
                                    ControlType = SharePointSiteObject.MetaDataTermSet
                                });
                                await skMigrator.StartTermSetPreMigrationCheck(this.SourceManagedMetadataExplorer.TermSetGroups.ToList(), this.TargetManagedMetadataExplorer.CurrentTermGroup.MapTo<SKTermGroup>(),sourceTermStore,destTermStore);
                            }
                            else if (SourceManagedMetadataExplorer.SelectedItems.FirstOrDefault()?.GetType() == typeof(MetaDataTerm))
                            {
                                await GenerateReport(new MigrationReportSaveEventArgs
                                {
                                    Report = MigrationConfig.Report,
                                    SaveMode = Cyrenex.SPMigrator.SKModels.SaveMode.Start,
                                    ControlType = SharePointSiteObject.MetaDataTerm
                                });
                                // Unlike migration, the term precheck receives the terms in a
                                // ConcurrentBag and gets both the source and target current term
                                // sets.
                                await skMigrator.StartTermPreMigrationCheck(new ConcurrentBag<SKTerm>(SourceManagedMetadataExplorer.SelectedItems
                                    .Select(t => AutoMapperBootstrapper.ConvertMetaDataTermToSKTerm(t as MetaDataTerm)).ToList()),
                                    AutoMapperBootstrapper.ConvertMetaDataTermSetToSKTermSet(SourceManagedMetadataExplorer.CurrentTermSet),
                                    AutoMapperBootstrapper.ConvertMetaDataTermSetToSKTermSet(TargetManagedMetadataExplorer.CurrentTermSet), sourceTermStore, destTermStore);
                            }
                        }

                        MigrationConfig.FinishAddItems();
                        await BlockingCollectionHandle;
                        SetMigrationStatusFromConfig();

                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is recorded as Cancelled here, with no CnvrtStartedToCancel
                    // step.
                    MigrationConfig.FinishAddItems();

                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogError("MigrateMetaData: Opeartion Cancelled by User");
                    this.MigrationStatus = MigrationStatus.Cancelled;
                }
                catch (Exception e)
                {
                    MigrationConfig.FinishAddItems();

                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogException(e, "");
                    this.MigrationStatus = MigrationStatus.Failed;

                }
                finally
                {
                    // Reset first so a failing report or dialog step cannot leave later prechecks
                    // blocked.
                    IsAlreadyOpnedPopup = false;
                    await GenerateReport(new MigrationReportSaveEventArgs()
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = Cyrenex.SPMigrator.SKModels.SaveMode.Return
                    });
                    // This precheck neither refreshes the target explorer nor publishes a
                    // recent-sessions update.
                    this.NotifyMigrationCompleted();

                    this.ShowMigrationCompletionDialog(ActionType, false);
                    IsTurbo = false;
                }
            }
        }
        #endregion

        #endregion
    }
}
