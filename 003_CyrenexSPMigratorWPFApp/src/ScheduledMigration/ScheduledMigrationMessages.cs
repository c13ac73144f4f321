/*
 * Two plain data classes for opening scheduled-migration views: one carries a status with an
 * optional tab name and item id list, the other a scheduled item plus two ids.
 */
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    public class OpenScheduledJobsMessage
    {
        public ScheduledMigrationStatus Status { get; set; }

        public string TabName { get; set; }

        public List<int> ScheduledItemIds { get; set; }

        /// <summary>
        /// Only Status is set here, so TabName and ScheduledItemIds stay null unless the sender
        /// assigns them.
        /// </summary>
        public OpenScheduledJobsMessage(ScheduledMigrationStatus status)
        {
            Status = status;
        }
    }

    public class OpenMigrationScheduleMessage
    {
        public ScheduledItem ScheduledItem { get; set; }
        public int ScheduledHistoryViewId { get; set; }
        public int ScheduledMasterJobId { get; set; }
    }
}
