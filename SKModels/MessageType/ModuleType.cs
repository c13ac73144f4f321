namespace Cyrenex.SPMigrator.SKModels.MessageType
{
    /// <summary>The section (tab host) of the program a screen or message belongs to.</summary>
    public enum ModuleType
    {
        Migrate,
        Teams
    }
}
