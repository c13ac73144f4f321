using Cyrenex.SPMigrator.SKModels;
using Newtonsoft.Json;
using System;

namespace Cyrenex.SPMigrator.Services.ScheduledMigration
{
    /// <summary>
    /// One scheduled migration job as the program's local store keeps it: what to migrate
    /// (MigrationModule, SharePointObect, the serialized MigrationConfig and the selected source
    /// items), when (ScheduleInterval with its ScheduleConfig JSON between StartsFrom and EndsOn, or
    /// ScheduledDate for a one-time job; ParentId names a job to run after) and its state.
    /// </summary>
    public class ScheduledItem
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>The job's name as the lists and parent pickers show it.</summary>
        [JsonIgnore]
        public string Title => Name;

        public string Comments { get; set; }

        public MigrationModule MigrationModule { get; set; }

        public SharePointSiteObject SharePointObect { get; set; }

        /// <summary>The MigrationConfigPackage of the run, as JSON.</summary>
        public string MigrationConfig { get; set; }

        public string SelectedSourceItems { get; set; }

        public string AditionalInfo { get; set; }

        public string CopyOptions { get; set; }

        public ScheduledMigrationStatus MigrationStatus { get; set; }

        public ScheduleInterval ScheduleInterval { get; set; }

        /// <summary>The interval's settings as JSON (OneTime, Hourly, Daily, Weekly or Monthly).</summary>
        public string ScheduleConfig { get; set; }

        public DateTime ScheduledDate { get; set; }

        public DateTime StartsFrom { get; set; }

        public DateTime EndsOn { get; set; }

        public DateTime LastRan { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime ModifiedOn { get; set; }

        public DateTime CompletedOn { get; set; }

        /// <summary>The report of the last run.</summary>
        public Guid ReportId { get; set; }

        /// <summary>0 (or the job's own id) for a job that runs on its own schedule.</summary>
        public int ParentId { get; set; }

        public string ParentName { get; set; }

        /// <summary>The job belongs to a master job (a Teams plan) and runs when that one has completed.</summary>
        public bool IsRunByMasterJob { get; set; }

        public bool IsParentJobIsMasterJob { get; set; }

        /// <summary>
        /// When the last "sign in again" notice for this job was sent (a held-back Teams job raises
        /// at most one a day); DateTime.MinValue until the first.
        /// </summary>
        public DateTime LastSendNotificationDate { get; set; }
    }
}
