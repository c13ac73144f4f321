namespace Cyrenex.SPMigrator.SKModels.Cloud
{
    /// <summary>What a Box shared link lets its users do.</summary>
    public class BoxSharedLinkPermissions
    {
        public bool CanDownload { get; set; }
        public bool CanPreview { get; set; }
    }
}
