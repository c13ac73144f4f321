namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>The description of a Slack channel as the configuration steps show it.</summary>
    public class SlackChannelMetaData
    {
        public string Description { get; set; }
    }
}
