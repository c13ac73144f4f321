namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>What a site's sharing links let people do by default.</summary>
    public enum SharingPermissionType
    {
        Uninitialized,
        View,
        Edit
    }
}
