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
    }
}
