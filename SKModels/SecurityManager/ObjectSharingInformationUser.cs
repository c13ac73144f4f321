namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>A person or group a sharing link is shared with.</summary>
    public class ObjectSharingInformationUser
    {
        public int Id { get; set; }
        public SMPrincipal Principal { get; set; }
        public string Name => Principal?.Name;
        public string Email => Principal?.Email;
        public string LoginName => Principal?.LoginName;
        /// <summary>A guest from outside the organization, known by email.</summary>
        public bool IsExternal => Principal is SMUser user && user.IsExternal;
    }
}
