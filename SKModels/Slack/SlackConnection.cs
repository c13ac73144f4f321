using System;

namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>A signed-in Slack workspace.</summary>
    public class SlackConnection
    {
        /// <summary>Identifies the saved connection (the store keys connections by it).</summary>
        public string Id { get; set; }
        public string AppId { get; set; }
        public string OrganizationID { get; set; }
        public SlackWorkSpace WorkSpace { get; set; }
        public SlackUser AdminUser { get; set; }
        public SlackUser CurrentUser { get; set; }
        public string SlackToken { get; set; }
        public DateTime ConnectedDate { get; set; }
        public bool IsThrottledOrServiceUnavailable { get; set; }
    }
}
