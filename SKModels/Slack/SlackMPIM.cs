namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>A Slack group chat (mpim): a conversation of several members started by one of them.</summary>
    public class SlackMPIM : SlackConversation
    {
        /// <summary>The id of the member who started the chat.</summary>
        public string CreatedBy { get; set; }
    }
}
