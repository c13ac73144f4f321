namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// An account of the file system's machine or domain (a user or a group), as a file-system
    /// import reads it to map the accounts on the source's access rules.
    /// </summary>
    public class FSUserOrGroupInfo
    {
        /// <summary>DOMAIN\name (or MACHINE\name for a local account), as the access rules name it.</summary>
        public string LoginName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Sid { get; set; }
        public bool IsGroup { get; set; }
        public bool IsDomain { get; set; }
    }
}
