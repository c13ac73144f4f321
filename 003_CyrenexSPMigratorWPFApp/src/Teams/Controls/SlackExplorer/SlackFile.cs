/*
 * Bindable wrapper that pairs a SlackFileInfo with display strings for its creation and
 * modification times. SlackFileInfo, Created and Modified raise change notifications when set.
 * MimeType and FileType are plain auto-properties, so a binding sees only the value present when
 * it reads them.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels.Slack;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.SlackExplorer
{
    public class SlackFile:PropertyChangedBase
    {
        private SlackFileInfo slackFileInfo;

        public SlackFileInfo SlackFileInfo
        {
            get { return slackFileInfo; }
            set { slackFileInfo = value; NotifyOfPropertyChange(() => SlackFileInfo); }
        }

        private string created;

        public string Created
        {
            get { return created; }
            set { created = value; NotifyOfPropertyChange(() => Created); }
        }

        private string modified;

        public string Modified
        {
            get { return modified; }
            set { modified = value;NotifyOfPropertyChange(() => Modified); }
        }

        public string MimeType { get; set; }
        public string FileType { get; set; }
    }
}
