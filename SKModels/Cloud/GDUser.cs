namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>A Google Drive user (the signed-in account, or the one who shared an item).</summary>
    public class GDUser
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
    }
}
