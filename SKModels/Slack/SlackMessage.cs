using System;

namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>A message of a conversation; a thread's replies carry its ThreadTs.</summary>
    public class SlackMessage
    {
        public string Ts { get; set; }
        public string ThreadTs { get; set; }
        public string User { get; set; }
        public string Text { get; set; }
        public int ReplyCount { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
