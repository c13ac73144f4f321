using System;

namespace Cyrenex.SPMigrator.Slack
{
    /// <summary>A Slack Web API call answered with "ok": false.</summary>
    public class SlackApiException : Exception
    {
        public SlackApiException(string method, string error) : base($"Slack {method} failed: {error}")
        {
            Error = error;
        }

        public string Error { get; }
    }
}
