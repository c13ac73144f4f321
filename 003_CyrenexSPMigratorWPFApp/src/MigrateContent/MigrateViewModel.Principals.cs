/*
 * Runs the site-column, user and group operations of the migration screen, each either as a
 * pre-migration check or as a migration of the source explorer's selection into the target web.
 * Each run follows the same sequence: PrepareForMigration, then MigrationConfig is filled with
 * source and target web info, template, cancellation source and mappings, the report is
 * initialized and its initial copy saved, StartListening is started on a background task, a
 * migrator from MigrationBaseFactory processes the selected items, and finally FinishAddItems is
 * called and the listener task awaited. The cancel and error paths repeat that drain step before
 * setting the status. A finally block saves the final report, refreshes the target explorer,
 * publishes UpdateRecentSessions and shows the completion dialog. CopyUsers and CopyGroups check
 * disk space and the IsAlreadyOpnedPopup guard, then pick the pre-migration or migration path from
 * the ActionType they are given.
 */
namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    using Caliburn.Micro;
    using Cyrenex.SPMigrator.Helper.Common;
    using Cyrenex.SPMigrator.Helper.Migration;
    using Cyrenex.SPMigrator.Services.Common;
    using Cyrenex.SPMigrator.SKModels;
    using Cyrenex.SPMigrator.SKModels.Events;
    using Cyrenex.SPMigrator.SKModels.Migration;
    using Cyrenex.SPMigrator.SKModels.SharePoint;
    using Cyrenex.SPMigrator.Services.Contracts;
    using Cyrenex.SPMigrator.Services.Contracts.PreMigration;
    using Cyrenex.SPMigrator.WPF.App.Controls.SiteColumnExplorer;
    using Cyrenex.SPMigrator.WPF.App.Dialogs;
    using Cyrenex.SPMigrator.WPF.App.Messages;
    using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// MigrateViewModel
    /// </summary>
    public partial class MigrateViewModel : MigrationBaseScreen,
        IHandle<SKMigrationTemplate>,
        IHandle<CloseDialogMessage>,
        IHandle<ExportToExcelMessage>,
        IHandle<StartPostCheckMigrationMessage>
    {
        /// <summary>
        /// MigrateSiteColumns
        /// </summary>
        public async Task MigrateSiteColumns()
        {
            // Every path reaches the finally block below, including an empty selection. The final
            // report save, explorer refresh and completion dialog therefore happen even when
            // nothing was migrated.
            try
            {

                // PrepareForMigration runs before the selection check here, so it is called even
                // when no site column is selected.
                PrepareForMigration();
                // With an empty source selection the method skips all migration work and goes
                // straight to the finally block.
                if (SourceSiteColumnExplorer.SelectedItems.Count > 0)
                {
                    MigrationStatus = MigrationStatus.Migrating;
                    ActionType = ActionType.Migrate;
                    MigrationConfig.ActionType = ActionType;
                    // Each web info pairs the connection's site URL and name with the WebId of the
                    // explorer the items were picked in.
                    MigrationConfig.CurrentSourceWeb = new Cyrenex.SPMigrator.SKModels.Migration.SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceSiteColumnExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb = new Cyrenex.SPMigrator.SKModels.Migration.SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetSiteColumnExplorer.WebId);

                    // wait to migration till saving of report, to avoid new connection from migration
                    MigrationConfig.Template = MigrationTemplate;
                    // The config holds both the token and its source, so code reading
                    // MigrationConfig can observe cancellation of this run and can also reach the
                    // source that triggers it.
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;

                    // Mappings already held by the view model take priority. Saved mappings are
                    // loaded only when the property is null. Site template mappings are read
                    // without awaiting.
                    MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                    MigrationConfig.SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();

                    // The report must exist before the initial save below, which passes
                    // MigrationConfig.Report.
                    MigrationConfig.InitializeReport(MigrationSessionType.Migration);
                    await GenerateReport(new MigrationReportSaveEventArgs
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.ReportInitial,
                        ControlType = SharePointSiteObject.SiteColums
                    });

                    await SetRootSiteUrl();

                    // The listener starts before the migrator, so items can be consumed while
                    // migration is still running. The task is kept in BlockingCollectionHandle so
                    // the catch blocks can await it too.
                    BlockingCollectionHandle = Task.Run(StartListening);

                    // A new migrator is taken from the factory for each run. It is disposed when
                    // StartMigrateSiteColumns returns or throws, before FinishAddItems is called.
                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKSiteColumnMigrator>())
                    {
                        // Selected items are cast to SKField. An item of any other type throws
                        // InvalidCastException, which lands in the general catch.
                        await skMigrator.StartMigrateSiteColumns(SourceSiteColumnExplorer.SelectedItems.Cast<SKField>().ToList());
                    }

                    // Item production is marked finished before the listener is awaited, so the
                    // await below can complete once the queued items are handled.
                    MigrationConfig.FinishAddItems();

                    await BlockingCollectionHandle;

                    // Completed is set first, and SetMigrationStatusFromConfig may then replace it
                    // with a status taken from what the run recorded.
                    MigrationStatus = MigrationStatus.MigrationCompleted;
                    SetMigrationStatusFromConfig();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation drains the listener the same way as success, so items queued before
                // cancelling are still handled before the status changes.
                MigrationConfig.FinishAddItems();

                await BlockingCollectionHandle;

                MigrationConfig.Logger.LogError("MigrateSiteColumns: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.MigrationCancelled;
                // This conversion step exists only in the migration methods. The pre-migration
                // checks set Cancelled and stop there.
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                // Other exceptions are logged after the listener finishes and are not rethrown, so
                // the caller's await ends normally with the status set to failed.
                MigrationConfig.FinishAddItems();

                await BlockingCollectionHandle;

                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.MigrationFailed;
            }
            finally
            {
                // The final save uses SaveMode.ReportFinal and runs on every outcome, after the
                // status above has been set.
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.ReportFinal,
                    ControlType = SharePointSiteObject.SiteColums
                });

                NotifyMigrationCompleted();

                // The target explorer is reloaded so objects created by the run show up. This
                // happens after failures and cancellations as well.
                TargetSiteColumnExplorer.RefreshCollection();
                // Caliburn's PublishOnBackgroundThread runs the recent-sessions handlers off the
                // calling thread.
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType.Migrate, false);
                // IsTurbo is cleared at the end of each run, so it lasts for one run only.
                IsTurbo = false;
            }
        }


        /// <summary>
        /// Asks for confirmation and then runs a pre-migration check of the selected site columns.
        /// It needs the disk-space check to pass and no other dialog to be open. It uses the
        /// pre-migrator and tags the report as a PreMigration session.
        /// </summary>
        public async Task StartPreCheckSiteColumn()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                if (!IsAlreadyOpnedPopup)
                {
                    // The guard is set before the confirm dialog opens, so a second call cannot
                    // open another dialog or start a parallel check.
                    IsAlreadyOpnedPopup = true;
                    var result = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, "Do you want to start Pre-Migration?", 80), this);
                    if (result == MetroDialogResult.Ok)
                    {
                        try
                        {
                            // ActionType is set even when no column is selected. It is copied into
                            // the config only inside the selection check.
                            ActionType = ActionType.PreMigrate;

                            PrepareForMigration();

                            if (SourceSiteColumnExplorer.SelectedItems.Count > 0)
                            {
                                MigrationConfig.ActionType = ActionType;
                                MigrationConfig.CurrentSourceWeb = new Cyrenex.SPMigrator.SKModels.Migration.SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceSiteColumnExplorer.WebId);
                                MigrationConfig.CurrentDestinationWeb = new Cyrenex.SPMigrator.SKModels.Migration.SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetSiteColumnExplorer.WebId);

                                // wait to migration till saving of report, to avoid new connection from migration
                                MigrationConfig.Template = MigrationTemplate;
                                MigrationConfig.CancellationToken = CancelSource.Token;
                                MigrationConfig.cts = CancelSource;
                                // Site template mappings are not assigned on this path, unlike
                                // MigrateSiteColumns.
                                MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                                MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();

                                MigrationConfig.InitializeReport(MigrationSessionType.PreMigration);

                                // Here the root site URL is set before the initial report save,
                                // the reverse of the order in the migration methods.
                                await SetRootSiteUrl();

                                await GenerateReport(new MigrationReportSaveEventArgs
                                {
                                    Report = MigrationConfig.Report,
                                    SaveMode = SaveMode.ReportInitial,
                                    ControlType = SharePointSiteObject.SiteColums
                                });

                                using (var skMigrator = MigrationBaseFactory.GetInstance<ISKSiteColumnsContentTypePreMigrator>())
                                {
                                    // The listener starts inside the using block, after the
                                    // initial save and just before the pre-migrator begins.
                                    BlockingCollectionHandle = Task.Run(StartListening);
                                    await skMigrator.StartPreMigrationForSiteColumns(SourceSiteColumnExplorer.SelectedItems.Cast<SKField>().ToList());
                                }

                                using (var migrationHelper = MigrationBaseFactory.GetInstance<ISKMigrationHelper>())
                                {
                                    // The entry name depends on the selection size. One selected
                                    // field named "Region" gives "Region", while three selected
                                    // fields give "SiteColumns". The selection is cast and listed
                                    // again for each use.
                                    migrationHelper.AddNoWarningLogForMigrationReport(MigrationConfig.CurrentSourceWeb.SiteUrl, MigrationConfig.CurrentDestinationWeb.SiteUrl, SourceSiteColumnExplorer.SelectedItems.Cast<SKField>().ToList().Count == 1 ? SourceSiteColumnExplorer.SelectedItems.Cast<SKField>().ToList()[0].DisplayName : "SiteColumns", SharePointSiteObject.SiteColums, ActionType.PreMigrate);
                                }

                                // FinishAddItems is called only after both the pre-migrator and
                                // the no-warning helper call have returned.
                                MigrationConfig.FinishAddItems();

                                await BlockingCollectionHandle;

                                MigrationStatus = MigrationStatus.MigrationCompleted;
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            MigrationConfig.FinishAddItems();

                            await BlockingCollectionHandle;

                            // Unlike MigrateSiteColumns, cancellation here has no
                            // CnvrtStartedToCancel step.
                            MigrationConfig.Logger.LogError("PreCheckSiteColumn: Operation Cancelled by User");
                            MigrationStatus = MigrationStatus.MigrationCancelled;
                        }
                        catch (Exception ex)
                        {
                            MigrationConfig.FinishAddItems();

                            await BlockingCollectionHandle;

                            MigrationConfig.Logger.LogException(ex);
                            MigrationStatus = MigrationStatus.MigrationFailed;
                        }
                        finally
                        {
                            await GenerateReport(new MigrationReportSaveEventArgs
                            {
                                Report = MigrationConfig.Report,
                                SaveMode = SaveMode.ReportFinal,
                                ControlType = SharePointSiteObject.SiteColums
                            });

                            NotifyMigrationCompleted();

                            TargetSiteColumnExplorer.RefreshCollection();
                            EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                            ShowMigrationCompletionDialog(ActionType.PreMigrate, false);
                            IsTurbo = false;
                            IsAlreadyOpnedPopup = false;
                        }
                    }
                    // Reached both after a confirmed run and after a declined dialog, so the guard
                    // is released in either case.
                    IsAlreadyOpnedPopup = false;
                }
            }
        }


        #region Users
        /// <summary>
        /// Entry point for user operations. After the disk-space check it proceeds only when both
        /// user explorers exist, no migration is in progress and no dialog is open. PreMigrate goes
        /// straight to the check; any other action goes through the copy-option dialog to
        /// MigrateUsers.
        /// </summary>
        public async Task CopyUsers(ActionType actionType)
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    if (SourceUserExplorer != null && TargetUserExplorer != null && !IsMigrationInProgress && !IsAlreadyOpnedPopup)
                    {
                        IsBusy = false;
                        // The guard stays set for the whole run, because the awaited run methods
                        // finish before the finally block clears it.
                        IsAlreadyOpnedPopup = true;
                        ActionType = actionType;
                        if (ActionType == ActionType.PreMigrate)
                            await StartPreMigrationCheckForUsers();
                        else
                        {
                            // Migration starts only when the users copy-option dialog returns Ok.
                            // Any other result ends the call with nothing changed.
                            if (await ViewSiteObjectCopyOptionDialog(SharePointSiteObject.Users) == MetroDialogResult.Ok)
                            {
                                await MigrateUsers();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the dialogs or the routing are logged here instead of thrown.
                    // The run methods catch their own exceptions before they reach this point.
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    IsAlreadyOpnedPopup = false;
                }
            }
        }


        public async Task MigrateUsers()
        {
            try
            {
                // Unlike MigrateSiteColumns, PrepareForMigration runs here only when at least one
                // user is selected.
                if (SourceUserExplorer.SelectedItems.Count > 0)
                {
                    PrepareForMigration();

                    ActionType = ActionType.Migrate;
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceUserExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetUserExplorer.WebId);

                    // wait to migration till saving of report, to avoid new connection from migration
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    // When PeopleOrGroupMappings is null, the saved mappings are loaded. When it
                    // is set, the saved mappings are loaded only if the template's
                    // IsDefaultUserOrGroupMappings is true; otherwise the config gets null.
                    // Permission level and site template mappings are not assigned on this path.
                    MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings == null ? await GetSavedPeopleOrGroupMappings() : (MigrationTemplate.IsDefaultUserOrGroupMappings ? await GetSavedPeopleOrGroupMappings() : null);

                    MigrationConfig.InitializeReport(MigrationSessionType.Migration);
                    await GenerateReport(new MigrationReportSaveEventArgs
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.ReportInitial,
                        ControlType = SharePointSiteObject.Users
                    });

                    await SetRootSiteUrl();

                    BlockingCollectionHandle = Task.Run(StartListening);

                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKUserMigrator>())
                    {
                        // Selected items are cast to SKPeopleOrGroupInfo before being handed to
                        // the user migrator.
                        await skMigrator.StartMigrateUsers(SourceUserExplorer.SelectedItems.Cast<SKPeopleOrGroupInfo>().ToList());
                    }

                    MigrationConfig.FinishAddItems();

                    await BlockingCollectionHandle;

                    // The status comes only from SetMigrationStatusFromConfig. No Completed value
                    // is set first, as MigrateSiteColumns does.
                    SetMigrationStatusFromConfig();
                }
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();

                await BlockingCollectionHandle;

                MigrationConfig.Logger.LogError("MigrateUsers: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.MigrationCancelled;
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();

                await BlockingCollectionHandle;

                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.MigrationFailed;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.ReportFinal,
                    ControlType = SharePointSiteObject.Users
                });
                NotifyMigrationCompleted();

                TargetUserExplorer.RefreshCollection();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType.Migrate, false);
                IsTurbo = false;
            }
        }

        /// <summary>
        /// Runs the pre-migration check for the selected users. It does not set ActionType itself;
        /// it copies whatever ActionType holds into the config, which CopyUsers sets to PreMigrate
        /// beforehand.
        /// </summary>
        public async Task StartPreMigrationCheckForUsers()
        {
            try
            {
                if (SourceUserExplorer.SelectedItems.Count > 0)
                {
                    PrepareForMigration();

                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceUserExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetUserExplorer.WebId);

                    // wait to migration till saving of report, to avoid new connection from migration
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? await GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();
                    // This check assigns all three mapping kinds, each preferring the view-model
                    // value over the saved one.
                    MigrationConfig.SiteTemplateMappings = SiteTemplateMappings ?? GetSavedSiteTemplateMappings();

                    MigrationConfig.InitializeReport(MigrationSessionType.PreMigration);
                    // As in the site-column check, the root site URL is set before the initial
                    // report save.
                    await SetRootSiteUrl();
                    await GenerateReport(new MigrationReportSaveEventArgs
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.ReportInitial,
                        ControlType = SharePointSiteObject.Users
                    });

                    BlockingCollectionHandle = Task.Run(StartListening);

                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKUserOrGroupPreMigrator>())
                    {
                        await skMigrator.StartPreMigrationForUsers(SourceUserExplorer.SelectedItems.Cast<SKPeopleOrGroupInfo>().ToList());
                    }

                    MigrationConfig.FinishAddItems();

                    await BlockingCollectionHandle;
                    // Completed is set directly here. SetMigrationStatusFromConfig is not
                    // consulted on this pre-migration path.
                    MigrationStatus = MigrationStatus.MigrationCompleted;
                }
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();

                await BlockingCollectionHandle;

                MigrationConfig.Logger.LogError("StartPreMigrationCheckForUsers: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.MigrationCancelled;
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();

                await BlockingCollectionHandle;

                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.MigrationFailed;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.ReportFinal,
                    ControlType = SharePointSiteObject.Users
                });
                NotifyMigrationCompleted();

                TargetUserExplorer.RefreshCollection();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                // The completion dialog is shown as a PreMigrate result whatever the outcome of
                // the check.
                ShowMigrationCompletionDialog(ActionType.PreMigrate, false);
                IsTurbo = false;
            }
        }
        #endregion

        #region Groups
        /// <summary>
        /// Group counterpart of CopyUsers. Besides disk space, its only guard is the open-dialog
        /// flag, so the explorers and the in-progress flag are not checked before routing.
        /// </summary>
        public async Task CopyGroups(ActionType actionType)
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    if (!IsAlreadyOpnedPopup)
                    {
                        IsBusy = false;
                        IsAlreadyOpnedPopup = true;
                        ActionType = actionType;
                        if (ActionType == ActionType.PreMigrate)
                        {
                            await StartPreMigrationCheckForGrouops();
                        }
                        else
                        {
                            // Group migration starts only after the groups copy-option dialog
                            // returns Ok.
                            if (await ViewSiteObjectCopyOptionDialog(SharePointSiteObject.Groups) == MetroDialogResult.Ok)
                            {
                                await MigrateGroups();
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
                    IsAlreadyOpnedPopup = false;
                }
            }
        }
        /// <summary>
        /// Migrates the selected groups of the source group explorer, or only their members when
        /// both explorers are drilled down.
        /// </summary>
        public async Task MigrateGroups()
        {
            try
            {
                if (SourceGroupExplorer.SelectedItems.Count > 0)
                {
                    PrepareForMigration();
                    ActionType = ActionType.Migrate;
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceConnection.SiteUrl, SourceConnection.SiteName, SourceGroupExplorer.WebId);
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetConnection.SiteUrl, TargetConnection.SiteName, TargetGroupExplorer.WebId);

                    // wait to migration till saving of report, to avoid new connection from migration
                    MigrationConfig.Template = MigrationTemplate;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    // Both branches come down to the template flag. With
                    // IsDefaultUserOrGroupMappings true, the saved mappings are loaded whether or
                    // not PeopleOrGroupMappings is null. With the flag false, the config gets
                    // null, even when PeopleOrGroupMappings holds values.
                    MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings is null && MigrationTemplate.IsDefaultUserOrGroupMappings ? await GetSavedPeopleOrGroupMappings() : (MigrationTemplate.IsDefaultUserOrGroupMappings ? await GetSavedPeopleOrGroupMappings() : null);

                    MigrationConfig.InitializeReport(MigrationSessionType.Migration);
                    await GenerateReport(new MigrationReportSaveEventArgs
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.ReportInitial,
                        ControlType = SharePointSiteObject.Groups
                    });

                    await SetRootSiteUrl();

                    BlockingCollectionHandle = Task.Run(StartListening);

                    using (var skMigrator = MigrationBaseFactory.GetInstance<ISKSharePointGroupMigrator>())
                    {
                        // When both explorers are drilled into a group, the selected members are
                        // added to the group chosen in the target explorer. Otherwise whole groups
                        // are migrated.
                        if (SourceGroupExplorer.IsDrillDown && TargetGroupExplorer.IsDrillDown)
                            await skMigrator.MigrateGroupUsers(SourceGroupExplorer.SelectedItems.Cast<SKPeopleOrGroupInfo>().ToList(), TargetGroupExplorer.SelectedGroup);
                        else
                            await skMigrator.StartMigrateGroups(SourceGroupExplorer.SelectedItems.Cast<SKPeopleOrGroupInfo>().ToList());
                    }

                    MigrationConfig.FinishAddItems();

                    await BlockingCollectionHandle;

                    // As in MigrateUsers, the final status is read from the config after the
                    // listener has drained.
                    SetMigrationStatusFromConfig();
                }
            }
            catch (OperationCanceledException)
            {
                MigrationConfig.FinishAddItems();

                await BlockingCollectionHandle;

                MigrationConfig.Logger.LogError("MigrateGroups: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.MigrationCancelled;
                // Cancellation converts recorded entries only when IsCancelledByBehaviour is set,
                // matching the other migration methods.
                if (IsCancelledByBehaviour)
                    await CnvrtStartedToCancel();
            }
            catch (Exception ex)
            {
                MigrationConfig.FinishAddItems();

                await BlockingCollectionHandle;

                MigrationConfig.Logger.LogException(ex);
                MigrationStatus = MigrationStatus.MigrationFailed;
            }
            finally
            {
                await GenerateReport(new MigrationReportSaveEventArgs
                {
                    Report = MigrationConfig.Report,
                    SaveMode = SaveMode.ReportFinal,
                    ControlType = SharePointSiteObject.Groups
                });
                NotifyMigrationCompleted();

                // The target group explorer is reloaded on every outcome, so new groups or members
                // appear after the run.
                TargetGroupExplorer.RefreshCollection();
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                ShowMigrationCompletionDialog(ActionType.Migrate, false);
                IsTurbo = false;
            }
        }
        #endregion

    }
}
