/*
 * Message naming a migration module and a schedule master item; both are plain settable references
 * with no defaults or validation.
 */
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Messages
{
    public class CloseTeamsTabMessage : MessageBase
    {
        public MigrationModule MigrationModule { get; set; }
        public ScheduleMasterItem ScheduleMasterItem { get; set; }
    }
}
