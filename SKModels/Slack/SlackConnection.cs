using System;
using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels.Slack
{
    /// <summary>A signed-in Slack workspace.</summary>
    public class SlackConnection : INotifyPropertyChanged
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
        /// <summary>The row's menu is open in the connections list (closed after a delete).</summary>
        public bool IsMenuButtonChecked
        {
            get => _isMenuButtonChecked;
            set { _isMenuButtonChecked = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMenuButtonChecked))); }
        }
        private bool _isMenuButtonChecked;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
