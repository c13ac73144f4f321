namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>How far a grant or removal of permissions reaches, and whether it mails the people concerned.</summary>
    public class SMOptions
    {
        public bool CanIncludeSubSites { get; set; }
        public bool CanIncludeLists { get; set; }
        public bool CanIncludeItems { get; set; }
        public bool CanSendEmail { get; set; }
        public string EmailContent { get; set; }
        /// <summary>No level was chosen: the site's default level is given.</summary>
        public bool CanGrantDefaultPermission { get; set; }
    }
}
