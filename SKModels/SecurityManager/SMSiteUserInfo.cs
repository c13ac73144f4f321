namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>
    /// A site user's profile as the site's user information list holds it (an external user's details).
    /// </summary>
    public class SMSiteUserInfo
    {
        public string Title { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string SIPAddress { get; set; }
        public string WebSite { get; set; }
        public string Department { get; set; }
        public string Office { get; set; }
        public string MobilePhone { get; set; }
        public string WorkPhone { get; set; }
    }
}
