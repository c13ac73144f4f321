namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>A SharePoint user of a site collection.</summary>
    public class SMUser : SMPrincipal
    {
        public string Title { get; set; }
        /// <summary>A guest from another tenant (its login name holds "#ext#").</summary>
        public bool IsExternal { get; set; }
        /// <summary>A guest invited by a sharing e-mail (an "#ext#" account).</summary>
        public bool IsShareByEmailGuestUser { get; set; }
        public bool IsSiteAdmin { get; set; }
        /// <summary>The account no longer exists in the directory (a dead account).</summary>
        public bool IsOrphan { get; set; }
        /// <summary>The groups of its site collection the user is a member of.</summary>
        public int GroupsCount { get; set; }
    }
}
