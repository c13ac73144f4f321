/*
 * Backs the Teams To Teams home screen. The button handler publishes an OpenMigrationTabMessage on
 * the UI thread through the injected event aggregator, and the message carries this instance's id
 * to identify the sender.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent
{
    public class TeamsToTeamsHomeViewModel : Screen
    {
        private IEventAggregator _eventAggregator;
        public Guid ViewModelId { get; set; }

        public override string DisplayName
        {
            get
            {
                return "Teams To Teams";
            }
        }

        public TeamsToTeamsHomeViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // A new Guid per instance, so two home screens publish different ids.
            ViewModelId = Guid.NewGuid();
        }

        /// <summary>
        /// When canOpenContent is true, the TeamsToTeamsContent tab is requested; otherwise the
        /// TeamsToTeams tab is requested.
        /// </summary>
        public void OpenSlackToTeams(bool canOpenContent)
        {
            _eventAggregator.PublishOnUIThread(new OpenMigrationTabMessage()
            {
                ViewModelId = ViewModelId,
                MigrationTabItem = canOpenContent ? MigrationModule.TeamsToTeamsContent : MigrationModule.TeamsToTeams
            });
            NotifyOfPropertyChange(() => DisplayName);
        }
    }
}
