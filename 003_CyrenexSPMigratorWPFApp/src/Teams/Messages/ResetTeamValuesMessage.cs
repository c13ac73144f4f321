/*
 * Carries a selected connection and a current screen number; if unset, the number stays zero.
 */
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Messages
{
    public class ResetTeamValuesMessage : MessageBase
    {
        public Connection SelectedConnection { get; set; }
        public int CurrentScreenNumber { get; set; }
    }
}
