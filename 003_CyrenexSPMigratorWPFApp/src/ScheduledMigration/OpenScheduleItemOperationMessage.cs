using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// A master job screen asks for an operation (edit schedule, edit settings, delete) on some of
    /// its items; SelectedScheduleItemIds is null when the operation is for the items the screen
    /// has checked.
    /// </summary>
    public class OpenScheduleItemOperationMessage
    {
        public ScheduledItemOperation ScheduledItemOperation { get; set; }

        public ScheduleMasterItem ScheduleMasterItem { get; set; }

        public List<int> SelectedScheduleItemIds { get; set; }
    }
}
