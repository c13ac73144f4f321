namespace Cyrenex.SPMigrator.SKModels.Graph
{
    /// <summary>A permission an app asks the user to consent to: its full name (resource/permission) and what the consent page says of it.</summary>
    public class ADPermissionScope
    {
        public string Value { get; set; }
        public string Description { get; set; }
    }
}
