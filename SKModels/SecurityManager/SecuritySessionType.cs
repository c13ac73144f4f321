namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>What a Security Manager session acted on: one site, a group, files (share links), a grant, permissions customized on a screen, sharing settings.</summary>
    public enum SecuritySessionType
    {
        Single,
        Group,
        Files,
        GRANT_PERMISSION,
        CustomizePermissions,
        UpdateSharingSettings
    }
}
