namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A permission entry of an item: who (user or group) holds which permission levels.
    /// </summary>
    public class PermissionInfo
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string LoginName { get; set; }
        public string PermissionLevels { get; set; }
        public PrincipalType PrincipalType { get; set; }
    }
}
