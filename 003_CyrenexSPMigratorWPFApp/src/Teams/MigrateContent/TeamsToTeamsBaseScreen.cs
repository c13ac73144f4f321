/*
 * Adds, on top of the shared Teams migration screen, the view models used only by the
 * tenant-to-tenant wizard (source connection picker, global settings, review) and one visibility
 * flag for each of its panels. Each property is backed by a field and raises a change notification
 * when set, so the bound view re-reads it. The deriving wizard builds these view models on demand
 * as steps are visited and shows one panel at a time by collapsing every flag before making its
 * own step Visible.
 */
using System.Windows;
using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamConnectionControls;
using Cyrenex.SPMigrator.WPF.App.Teams.ReviewScreens;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent
{
    /// <summary>
    /// Wizard screen for copying teams or their content from one tenant into another: besides the
    /// target connection, mappings, report counters and busy handling every Teams screen has, it
    /// holds the source connection, the global settings and the review step, each with the
    /// visibility its wizard step switches. Every panel starts collapsed until navigation shows it.
    /// </summary>
    public class TeamsToTeamsBaseScreen : TeamsMigrationBaseScreen
    {
        /// <summary>
        /// The source tenant's connection picker; it stays null until the wizard first reaches its
        /// source connection step.
        /// </summary>
        private TeamsConnectionsControlViewModel sourceConnection;
        /// <summary>
        /// Null until the global settings step is first shown; the review step and the scheduling
        /// code read it afterwards.
        /// </summary>
        private GlobalSettingsViewModel globalSettingsViewModel;
        /// <summary>
        /// Replaced on each visit to the review step and set back to null whenever the wizard
        /// resets.
        /// </summary>
        private TeamsToTeamsReviewViewModel teamsToTeamsReviewViewModel;
        /// <summary>
        /// All six flags start Collapsed, so nothing appears until navigation makes one step's
        /// panel Visible.
        /// </summary>
        private Visibility sourceConnectionControlVisibility = Visibility.Collapsed;
        private Visibility sourceResourceExplorerVMVisibility = Visibility.Collapsed;
        private Visibility targetConnectionControlVisibility = Visibility.Collapsed;
        private Visibility mappingsViewModelVisibility = Visibility.Collapsed;
        private Visibility globalSettingsViewModelVisibility = Visibility.Collapsed;
        private Visibility teamsToTeamsReviewScreenVisibility = Visibility.Collapsed;

        /// <summary>
        /// Setting this notifies the view, so the content control bound to it swaps when the picker
        /// is created or cleared.
        /// </summary>
        public TeamsConnectionsControlViewModel SourceConnection
        {
            get => sourceConnection;
            set { sourceConnection = value; NotifyOfPropertyChange(() => SourceConnection); }
        }

        public GlobalSettingsViewModel GlobalSettingsViewModel
        {
            get => globalSettingsViewModel;
            set { globalSettingsViewModel = value; NotifyOfPropertyChange(() => GlobalSettingsViewModel); }
        }

        public TeamsToTeamsReviewViewModel TeamsToTeamsReviewViewModel
        {
            get => teamsToTeamsReviewViewModel;
            set { teamsToTeamsReviewViewModel = value; NotifyOfPropertyChange(() => TeamsToTeamsReviewViewModel); }
        }

        /// <summary>
        /// The other visibility flags follow the same pattern; each setter notifies only its own
        /// property.
        /// </summary>
        public Visibility SourceConnectionControlVisibility
        {
            get => sourceConnectionControlVisibility;
            set { sourceConnectionControlVisibility = value; NotifyOfPropertyChange(() => SourceConnectionControlVisibility); }
        }

        public Visibility SourceResourceExplorerVMVisibility
        {
            get => sourceResourceExplorerVMVisibility;
            set { sourceResourceExplorerVMVisibility = value; NotifyOfPropertyChange(() => SourceResourceExplorerVMVisibility); }
        }

        public Visibility TargetConnectionControlVisibility
        {
            get => targetConnectionControlVisibility;
            set { targetConnectionControlVisibility = value; NotifyOfPropertyChange(() => TargetConnectionControlVisibility); }
        }

        public Visibility MappingsViewModelVisibility
        {
            get => mappingsViewModelVisibility;
            set { mappingsViewModelVisibility = value; NotifyOfPropertyChange(() => MappingsViewModelVisibility); }
        }

        public Visibility GlobalSettingsViewModelVisibility
        {
            get => globalSettingsViewModelVisibility;
            set { globalSettingsViewModelVisibility = value; NotifyOfPropertyChange(() => GlobalSettingsViewModelVisibility); }
        }

        public Visibility TeamsToTeamsReviewScreenVisibility
        {
            get => teamsToTeamsReviewScreenVisibility;
            set { teamsToTeamsReviewScreenVisibility = value; NotifyOfPropertyChange(() => TeamsToTeamsReviewScreenVisibility); }
        }

        /// <summary>
        /// Adds no setup of its own; every service goes straight to the base screen.
        /// </summary>
        public TeamsToTeamsBaseScreen(ILifetimeScope scope, IConnectionManager connectionManager, IEventAggregator eventAggregator,
            IMetroDialogManager metroDialogManager, IMigrationHistoryManager migrationHistoryManager)
            : base(scope, connectionManager, eventAggregator, metroDialogManager, migrationHistoryManager)
        {
        }
    }
}
