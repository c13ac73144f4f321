namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>The kind of account a wizard's source connection is: Microsoft 365 or Slack.</summary>
    public enum ConnectionCategory
    {
        Microsoft,
        Slack
    }
}
