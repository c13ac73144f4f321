using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>A workspace's channel list as the Slack explorers cache it, with who read it.</summary>
    public class SlackChannelCache
    {
        public string SlackUserID { get; set; }
        public string SlackUserName { get; set; }
        public string WorkspaceID { get; set; }
        public string WorkspaceName { get; set; }
        public List<SlackChannel> ChannelResource { get; set; }
    }
}
