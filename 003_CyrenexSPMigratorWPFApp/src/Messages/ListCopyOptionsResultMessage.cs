using System;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration;

namespace Cyrenex.SPMigrator.WPF.App.Messages
{
    /// <summary>
    /// What a copy options dialog of a screen (ViewModelId) returns on Ok: the template to copy with, what
    /// it copies (ListCopyOptionsFor) and the action; when IsScheduledMigration, the schedule to save the
    /// run as (name, date, the job it follows, and the interval settings).
    /// </summary>
    public class ListCopyOptionsResultMessage
    {
        public Guid ViewModelId { get; set; }
        public SKMigrationTemplate SKMigrationTemplate { get; set; }
        public ListCopyOptionsFor ListCopyOptionsFor { get; set; }
        public ActionType ActionType { get; set; }
        public bool IsScheduledMigration { get; set; }
        public string ScheduleName { get; set; }
        public DateTime ScheduledDate { get; set; }
        /// <summary>Id of the scheduled job this one runs after (0: none).</summary>
        public int ScheduledParent { get; set; }
        public string ParentName { get; set; }
        public ScheduleConfigurationViewModel ScheduleJobConfiguration { get; set; }
    }
}
