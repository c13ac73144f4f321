/*
 * Carries one schedule master item; unlike the other messages, it has no MessageBase parent.
 */
using Cyrenex.SPMigrator.Services.ScheduledMigration;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Messages
{
    public class NavigateToTeamsScheduleView
    {
        public ScheduleMasterItem ScheduleMasterItem { get; set; }
    }
}
