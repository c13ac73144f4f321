/*
 * Home screen that turns a user's choice into a request to open one of two file-system-to-Teams
 * migration tabs. The constructor gives each instance a fresh Guid and keeps the injected event
 * aggregator. OpenFileSystemToTeams then publishes an OpenMigrationTabMessage stamped with that
 * Guid, so handlers can tell which screen sent it.
 */
#region cs std imports
using System;
#endregion

#region Proj imports
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
#endregion Proj imports

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.FileSystemToTeams
{
    public class FileSystemToTeamsHomeViewModel : Screen
    {
        #region Properties

        /// <summary>
        /// Set once per instance in the constructor and copied into every message this screen
        /// publishes.
        /// </summary>
        public Guid ViewModelId { get; set; }

        public override string DisplayName
        {
            get { return "File System To Teams"; }
        }

        #endregion

        #region Fields

        IEventAggregator _eventAggregator;

        #endregion

        #region Constructor

        public FileSystemToTeamsHomeViewModel(IEventAggregator eventAggregator)
        {
            this.ViewModelId = Guid.NewGuid();

            _eventAggregator = eventAggregator;
        }
        #endregion

        #region Command Methods

        public void OpenFileSystemToTeams(bool canOpenContent)
        {
            // True opens the content wizard, false the teams one (the tab host opens FSToTeamsContent
            // and FSToTeams); publishing on the UI thread lets handlers touch views directly.
            this._eventAggregator.PublishOnUIThread(new OpenMigrationTabMessage()
            {
                ViewModelId = this.ViewModelId,
                MigrationTabItem = canOpenContent ? SKModels.MigrationModule.FSToTeamsContent : SKModels.MigrationModule.FSToTeams
            });

            // DisplayName is a constant, so this notification makes bound views re-read the same
            // title.
            NotifyOfPropertyChange(() => DisplayName);
        }

        #endregion
    }
}
