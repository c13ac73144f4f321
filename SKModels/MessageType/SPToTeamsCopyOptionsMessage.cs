using Cyrenex.SPMigrator.SKModels.Teams;

namespace Cyrenex.SPMigrator.SKModels.MessageType
{
    /// <summary>The options of one SharePoint library's move into a team.</summary>
    public class SPToTeamsCopyOptionsMessage
    {
        public TeamLibraryItem TeamMigrationItem { get; set; }
        public SilentModeActionBehaviour SilentModeActionBehaviour { get; set; }
    }
}
