using Autofac;
using Cyrenex.SPMigrator.Connectors.Contracts;
using Cyrenex.SPMigrator.Connectors.Models;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.ScheduledMigration
{
    /// <summary>
    /// Picks the scheduled jobs that are due and runs each through the migration services the
    /// interactive screens use: the job's stored MigrationConfigPackage goes into a run scope of the
    /// container, whose IMigrationBaseFactory hands out the migrators. Each run is kept as a
    /// ScheduledHistory row pointing at its migration report; the report rows are saved with it.
    /// </summary>
    public class ScheduledJobRunner
    {
        private readonly IMigrationHistoryManager _store;
        private readonly ILifetimeScope _container;

        // The stored config also carries run-time members (logger, cancellation, scope) that
        // cannot be read back; the run gives it fresh ones.
        private static readonly JsonSerializerSettings ConfigSettings = new JsonSerializerSettings
        {
            Error = (sender, e) => e.ErrorContext.Handled = true
        };

        public ScheduledJobRunner(IMigrationHistoryManager store, ILifetimeScope container)
        {
            _store = store;
            _container = container;
        }

        /// <summary>
        /// The queued jobs due at now: a job on the clock whose next run has come, or a job that
        /// follows a parent once that parent (or master job) has completed. Expired jobs leave the
        /// queue first.
        /// </summary>
        public async Task<List<ScheduledItem>> GetDueJobsAsync(DateTime now)
        {
            await _store.MoveExpiredJobsToCompleteAsync();
            var due = new List<ScheduledItem>();
            foreach (var item in await _store.GetAllScheduledItemsAsync(ScheduledMigrationStatus.Scheduled))
            {
                if (!ScheduleRules.FollowsParent(item))
                {
                    if (ScheduleRules.IsDue(item, now))
                        due.Add(item);
                }
                else if (item.IsRunByMasterJob)
                {
                    if (await _store.IsMasterJobIsCompleted(item.ParentId))
                        due.Add(item);
                }
                else
                {
                    var parent = await _store.GetScheduledItemAsync(item.ParentId);
                    if (parent != null && parent.MigrationStatus == ScheduledMigrationStatus.Completed)
                        due.Add(item);
                }
            }
            return due;
        }

        /// <summary>Runs every due job, one after another, and returns their runs.</summary>
        public async Task<List<ScheduledHistory>> RunDueJobsAsync(DateTime now)
        {
            var runs = new List<ScheduledHistory>();
            foreach (var item in await GetDueJobsAsync(now))
                runs.Add(await RunAsync(item, now));
            return runs;
        }

        /// <summary>
        /// Runs one job: the item is marked Running and a run row opened; after the migration a
        /// one-time job (or one that followed a parent) is Completed, a repeating job goes back to
        /// the queue for its next slot; the run row closes with the run's outcome.
        /// </summary>
        public async Task<ScheduledHistory> RunAsync(ScheduledItem item, DateTime now)
        {
            var config = JsonConvert.DeserializeObject<MigrationConfigPackage>(item.MigrationConfig ?? "{}", ConfigSettings) ?? new MigrationConfigPackage();
            config.Logger = new SKLogger(Guid.NewGuid());
            config.MigrationModule = item.MigrationModule;
            var report = config.Report = new MigrationReport();

            item.MigrationStatus = ScheduledMigrationStatus.Running;
            item.LastRan = now;
            if (ScheduleRules.FollowsParent(item))
                item.ScheduledDate = now;
            await _store.UpdateScheduledItemAsync(item);
            var history = new ScheduledHistory
            {
                ScheduledItemId = item.Id,
                ReportId = report.Id,
                StartedOn = now,
                CompletedOn = now,
                ScheduledMigrationStatus = ScheduledMigrationStatus.Running
            };
            await _store.SaveScheduledHistoryAsync(history);
            await _store.SaveMigrationReportAsync(report);

            MigrationStatus outcome;
            try
            {
                using (var scope = _container.BeginLifetimeScope(b =>
                {
                    b.RegisterInstance(config);
                    b.RegisterInstance(config).As<CyrenexBaseConfig>();
                }))
                {
                    config.Scope = scope;
                    await RunJobAsync(scope.Resolve<IMigrationBaseFactory>(), config, item);
                }
                outcome = config.ReportItems.Any(r => r.Status == ItemMigrationStatus.Failed) ? MigrationStatus.CompletedWithErrors : MigrationStatus.Completed;
            }
            catch (OperationCanceledException)
            {
                outcome = MigrationStatus.Cancelled;
            }
            catch (Exception ex)
            {
                config.Logger.LogException(ex);
                outcome = MigrationStatus.Failed;
            }

            var rows = config.ReportItems;
            foreach (var row in rows)
                row.SessionId = report.Id;
            if (rows.Count > 0)
                await _store.SaveTransferredItemDetailsAsync(rows);

            item.MigrationStatus = item.ScheduleInterval == ScheduleInterval.None || ScheduleRules.FollowsParent(item)
                ? ScheduledMigrationStatus.Completed
                : ScheduledMigrationStatus.Scheduled;
            item.CompletedOn = DateTime.Now;
            item.ReportId = report.Id;
            await _store.UpdateScheduledItemAsync(item);

            history.ScheduledMigrationStatus = ScheduledMigrationStatus.Completed;
            history.MigrationStatus = outcome;
            history.CompletedOn = DateTime.Now;
            await _store.UpdateScheduledHistoryAsync(history);
            return history;
        }

        /// <summary>
        /// The migration of one job, by its module. An Alfresco content job keeps its folders and
        /// files (a Tuple of SCFolder and SCFile lists) in SelectedSourceItems, its target in
        /// AditionalInfo ({ListId, FolderUrl}) and its ContentMigrationTemplateMessage in CopyOptions.
        /// </summary>
        private static async Task RunJobAsync(IMigrationBaseFactory factory, MigrationConfigPackage config, ScheduledItem item)
        {
            switch (item.MigrationModule)
            {
                case MigrationModule.Alfresco:
                    var items = JsonConvert.DeserializeObject<Tuple<List<SCFolder>, List<SCFile>>>(item.SelectedSourceItems);
                    var target = JObject.Parse(item.AditionalInfo);
                    var template = JsonConvert.DeserializeObject<ContentMigrationTemplateMessage>(item.CopyOptions);
                    SKListOrLibrary destList;
                    using (var listHelper = factory.GetInstance<ISKListHelper>())
                        destList = await listHelper.GetListById(target.Value<string>("ListId") is string id ? Guid.Parse(id) : Guid.Empty,
                            config.DestinationConnection, config.CurrentDestinationWeb?.SiteUrl ?? config.DestinationConnection.SiteUrl);
                    if (destList == null)
                        throw new InvalidOperationException("The job's target library no longer exists.");
                    using (var migrator = factory.GetInstance<ISCContentMigrator>())
                        await migrator.StartContentMigration(items, destList, target.Value<string>("FolderUrl"), template, new ImportCopyOptionsMessage(),
                            config.AlfrescoConnection.SiteUrl, item.Name, new List<SKField>());
                    break;
                default:
                    throw new NotSupportedException($"Scheduled runs of {item.MigrationModule} jobs are not joined to their migrator yet.");
            }
        }
    }
}
