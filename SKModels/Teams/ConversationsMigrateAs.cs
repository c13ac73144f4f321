namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>
    /// How a channel's conversations are brought over: as channel posts, as an HTML transcript file in
    /// the channel's folder, or both; None (or Disable) brings none.
    /// </summary>
    public enum ConversationsMigrateAs
    {
        Post,
        Html,
        Both,
        None,
        Enable,
        Disable
    }
}
