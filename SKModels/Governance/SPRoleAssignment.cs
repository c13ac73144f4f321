using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.SKModels.Governance
{
    /// <summary>A permission given on an object with unique permissions, as the role assignment report lists it.</summary>
    public class SPRoleAssignment : SKMRoleAssignment
    {
        /// <summary>The folder holding the item the assignment is on (empty for webs and lists).</summary>
        public string FolderUrl { get; set; }
    }
}
