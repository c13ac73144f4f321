namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Whether a permission entry is given to a user or a group.
    /// </summary>
    public enum PrincipalType
    {
        User,
        Group
    }
}
