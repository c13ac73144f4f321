/*
 * Carries a busy flag and text; if unset, they stay false and null.
 */
using Cyrenex.SPMigrator.Helper.Common;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Messages
{
    public class BusyMessage : MessageBase
    {
        public bool IsBusy { get; set; }
        public string Message { get; set; }
    }
}
