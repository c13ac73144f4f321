namespace Cyrenex.SPMigrator.SKModels.SecurityManager
{
    /// <summary>The action a Security Manager session report records.</summary>
    public enum SecurityActionType
    {
        GRANT_PERMISSION,
        RemovePermissions,
        RemoveUniquePermissions,
        AddMembers,
        RemoveMembers,
        RemoveUsersFromGroup,
        EditShareLink,
        SharingPropertiesUpdate,
        // Groups and permission levels made, changed or deleted.
        CreateGroup,
        GroupSettings,
        DeleteGroup,
        AddPermissionLevel
    }
}
