using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    public partial class MigrationBaseScreen
    {
        private ConnectionDropdownViewModel sourceConnectionExplorer;
        private ConnectionDropdownViewModel targetConnectionExplorer;

        /// <summary>
        /// The screen's source and target connection pickers. Each screen builds them for its own side
        /// (ConnectionLocator) and follows their ConnectionSelected; they keep the chosen connections as
        /// saved, so a screen restores a connection it changed for a run from them.
        /// </summary>
        public ConnectionDropdownViewModel SourceConnectionExplorer
        {
            get { return sourceConnectionExplorer; }
            set { sourceConnectionExplorer = value; NotifyOfPropertyChange(() => SourceConnectionExplorer); }
        }

        public ConnectionDropdownViewModel TargetConnectionExplorer
        {
            get { return targetConnectionExplorer; }
            set { targetConnectionExplorer = value; NotifyOfPropertyChange(() => TargetConnectionExplorer); }
        }

        private bool isSrcConnectionEnabled = true;
        private bool isDestConnectionEnabled = true;
        private string connectionBtnTxt;

        /// <summary>Whether the source and target pickers can be changed: a screen turns them off while it runs.</summary>
        public bool IsSrcConnectionEnabled
        {
            get { return isSrcConnectionEnabled; }
            set { isSrcConnectionEnabled = value; NotifyOfPropertyChange(() => IsSrcConnectionEnabled); }
        }

        public bool IsDestConnectionEnabled
        {
            get { return isDestConnectionEnabled; }
            set { isDestConnectionEnabled = value; NotifyOfPropertyChange(() => IsDestConnectionEnabled); }
        }

        /// <summary>The text of a screen's connect button (the cloud sign-in, the database connection): what it connects to, or who is signed in.</summary>
        public string ConnectionBtnTxt
        {
            get { return connectionBtnTxt; }
            set { connectionBtnTxt = value; NotifyOfPropertyChange(() => ConnectionBtnTxt); }
        }
    }
}
