using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Newtonsoft.Json;

namespace Cyrenex.SKGovernance.Services.AuditManager
{
    /// <summary>
    /// Keeps the local governance store as JSON files in the program's local store
    /// (AppData\Cyrenex\Governance): DataCollectionJobs.json holds the jobs, Sites\{site id}.json
    /// what the last run collected from each site collection. A missing file is an empty table.
    /// </summary>
    public class SqliteManager : ISqliteManager
    {
        private const string JobsFileName = "DataCollectionJobs.json";
        private const string SitesFolderName = "Sites";

        // One read-modify-write at a time for every store of the process: the scheduler, the
        // running jobs and the screens each hold their own manager.
        private static readonly SemaphoreSlim StoreLock = new SemaphoreSlim(1, 1);

        private readonly string _storeFolderPath;

        public SqliteManager()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyrenex", "Governance"))
        {
        }

        public SqliteManager(string storeFolderPath)
        {
            _storeFolderPath = storeFolderPath;
        }

        public CyrenexBaseConfig CyrenexBaseConfig { get; set; }

        private string JobsFilePath => Path.Combine(_storeFolderPath, JobsFileName);

        private string SiteFilePath(Guid siteId) => Path.Combine(_storeFolderPath, SitesFolderName, siteId.ToString("N") + ".json");

        public async Task<List<DataCollectionJob>> GetDataCollectionJobsAsync()
        {
            return await Locked(() => Read<List<DataCollectionJob>>(JobsFilePath) ?? new List<DataCollectionJob>());
        }

        public async Task<List<ScheduleJobView>> GetScheduleJobsAsync(ScheduledJobStatus status)
        {
            return await Locked(() => (Read<List<ScheduleJobView>>(JobsFilePath) ?? new List<ScheduleJobView>())
                .Where(j => j.Status == status && !j.IsSoftDelete).ToList());
        }

        public async Task SaveOrUpdateDataCollectionJobAsync(DataCollectionJob job, bool isUpdate)
        {
            if (job.Id == Guid.Empty)
                job.Id = Guid.NewGuid();
            var stored = job is ScheduleJobView view ? view.GetDataCollectionJob() : job;
            await Locked(() =>
            {
                var jobs = Read<List<DataCollectionJob>>(JobsFilePath) ?? new List<DataCollectionJob>();
                int index = jobs.FindIndex(j => j.Id == stored.Id);
                if (index >= 0 && isUpdate)
                    jobs[index] = stored;
                else if (index < 0)
                    jobs.Add(stored);
                else
                    throw new InvalidOperationException($"The data collection job {stored.Id} already exists.");
                Write(JobsFilePath, jobs);
                return true;
            });
        }

        public async Task MoveInprogressSchedulesToCompleteAsync()
        {
            await Locked(() =>
            {
                var jobs = Read<List<DataCollectionJob>>(JobsFilePath);
                if (jobs == null)
                    return false;
                var interrupted = jobs.Where(j => j.Status == ScheduledJobStatus.Inprogress || j.Status == ScheduledJobStatus.Running).ToList();
                foreach (var job in interrupted)
                    job.Status = ScheduledJobStatus.Scheduled;
                if (interrupted.Count > 0)
                {
                    CyrenexBaseConfig?.Logger?.LogInfoMessage($"[MoveInprogressSchedulesToCompleteAsync] {interrupted.Count} interrupted job(s) rescheduled");
                    Write(JobsFilePath, jobs);
                }
                return true;
            });
        }

        public async Task<SiteCollectionData> GetActiveSCBySiteColIdAsync(string siteColId)
        {
            if (!Guid.TryParse(siteColId, out var siteId))
                return null;
            return await Locked(() =>
            {
                var jobs = Read<List<DataCollectionJob>>(JobsFilePath) ?? new List<DataCollectionJob>();
                var data = Read<SiteCollectionData>(SiteFilePath(siteId));
                return data != null && jobs.Any(j => j.Id == data.JobId && !j.IsSoftDelete) ? data : null;
            });
        }

        public async Task<SiteCollectionData> GetSiteCollectionDataAsync(Guid siteId)
        {
            return await Locked(() => Read<SiteCollectionData>(SiteFilePath(siteId)));
        }

        public async Task SaveSiteCollectionDataAsync(SiteCollectionData data)
        {
            if (data?.Site == null)
                throw new ArgumentException("The collected data names no site collection.", nameof(data));
            await Locked(() =>
            {
                Write(SiteFilePath(data.Site.SiteId), data);
                return true;
            });
        }

        private static async Task<T> Locked<T>(Func<T> action)
        {
            await StoreLock.WaitAsync();
            try
            {
                return action();
            }
            finally
            {
                StoreLock.Release();
            }
        }

        private static T Read<T>(string path) where T : class
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        // Written to a temporary file first, so a stop halfway leaves the previous table whole.
        private static void Write(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(value, Formatting.Indented));
            if (File.Exists(path))
                File.Delete(path);
            File.Move(temp, path);
        }

        public void Dispose()
        {
        }
    }
}
