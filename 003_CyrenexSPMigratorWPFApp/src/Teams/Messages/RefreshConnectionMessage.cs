using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.WPF.App.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Messages
{
    /// <summary>
    /// The saved Microsoft connections changed (one added or deleted); the connection lists reload.
    /// MigratorMenu names the sender's kind, so a list that already updated itself can skip it.
    /// </summary>
    public class RefreshConnectionMessage : MessageBase
    {
        public MigratorMenu MigratorMenu { get; set; }
    }
}
