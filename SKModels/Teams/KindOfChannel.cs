namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>
    /// Membership of a channel. Public and Regular are the standard channel everyone in the team sees
    /// (Graph's "standard"); Private and Shared are Graph's "private" and "shared".
    /// </summary>
    public enum KindOfChannel
    {
        Public,
        Regular,
        Private,
        Shared
    }
}
