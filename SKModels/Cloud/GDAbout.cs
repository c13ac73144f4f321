namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>The signed-in Google Drive account: its name (salutation) and its user.</summary>
    public class GDAbout
    {
        public string Name { get; set; }
        public GDUser User { get; set; }
    }
}
