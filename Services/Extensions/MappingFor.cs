namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>What a saved mapping pairs, recorded with it in the mappings store.</summary>
    public enum MappingFor
    {
        PermissionLevel,
        PeopleOrGroup,
        ContentType,
        SKContentType,
        Column,
        AlfrescoColumnMappings,
        FileSystem,
        FileSystemToLibrary
    }
}
