namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>
    /// How a Slack chat is taken over: the chats screen keeps a user's direct chats (USER) apart from
    /// group chats and channels (GROUPS); the conversations screen sends a chat to a one-on-one or a
    /// group chat of Teams.
    /// </summary>
    public enum ChatType
    {
        USER,
        GROUPS,
        OneOnOne,
        GroupChat
    }
}
