using Cyrenex.SPMigrator.SKModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.Services.ScheduledMigration
{
    /// <summary>
    /// A master job: one Teams migration plan grouping the scheduled items it created
    /// (ScheduledItemsIds), with the plan's template and people mappings and its own schedule.
    /// </summary>
    public class ScheduleMasterItem
    {
        public int Id { get; set; }

        public string Name { get; set; }

        [JsonIgnore]
        public string Title => Name;

        public MigrationModule MigrationModule { get; set; }

        public DateTime CreatedOn { get; set; }

        public string SourceConnectionUrl { get; set; }

        public string DestConnectionUrl { get; set; }

        /// <summary>The plan's people or group mappings, as JSON.</summary>
        public string PeopleInfo { get; set; }

        /// <summary>The plan's migration template, as JSON.</summary>
        public string TemplateInfo { get; set; }

        public List<int> ScheduledItemsIds { get; set; } = new List<int>();

        public int ScheduledJobsCount { get; set; }

        public ScheduledMigrationStatus MigrationStatus { get; set; }

        public ScheduleInterval ScheduleInterval { get; set; }

        public string ScheduleConfig { get; set; }

        public DateTime ScheduledDate { get; set; }

        public DateTime StartsFrom { get; set; }

        public DateTime EndsOn { get; set; }

        public int ParentId { get; set; }

        public string ParentName { get; set; }
    }
}
