using System.Collections.Generic;

namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>A Slack direct or group chat (im / mpim) chosen for migration, with its members.</summary>
    public class SlackConversation
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsIm { get; set; }
        public bool IsMPIM { get; set; }
        public List<SlackUser> Members { get; set; }
        /// <summary>When the chat was started, as the explorer shows it.</summary>
        public string Created { get; set; }
        public bool IsGroup { get; set; }
        public bool IsChannel { get; set; }
        public bool IsArchived { get; set; }
        /// <summary>Shared with other workspaces of the organisation.</summary>
        public bool IsOrgShared { get; set; }

        /// <summary>A channel listed by the Slack API, as a conversation (a channel wizard's job keeps it so).</summary>
        public static implicit operator SlackConversation(SlackChannel channel)
        {
            if (channel == null)
                return null;
            return new SlackConversation
            {
                Id = channel.Id,
                Name = channel.Name,
                IsIm = channel.IsIm,
                IsMPIM = channel.IsMpim,
                IsGroup = channel.IsMpim,
                IsChannel = !channel.IsIm && !channel.IsMpim,
                IsArchived = channel.IsArchived,
                IsOrgShared = channel.IsExternallyShared
            };
        }
    }
}
