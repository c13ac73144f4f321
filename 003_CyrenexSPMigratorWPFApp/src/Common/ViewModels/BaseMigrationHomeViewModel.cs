using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels.Migration;
using System;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Common.ViewModels
{
    /// <summary>
    /// Home tab of a migration section: the task entries its licence enables (set by the derived
    /// home) and the recent migration sessions read from the history store.
    /// </summary>
    public class BaseMigrationHomeViewModel : Screen
    {
        /// <summary>How many recent sessions the home tab lists.</summary>
        public const int RecentSessionsCount = 10;

        private bool isPollingCompleted;
        private bool isLoadingRecentSessions;

        public BaseMigrationHomeViewModel(IMigrationHistoryManager migrationHistoryManager, IEventAggregator eventAggregator)
        {
            MigrationHistoryManager = migrationHistoryManager;
            EventAggregator = eventAggregator;
            DisplayName = "Home";
            EventAggregator.Subscribe(this);
        }

        public IMigrationHistoryManager MigrationHistoryManager { get; }

        public IEventAggregator EventAggregator { get; }

        public BindableCollection<MigrationSessionReport> RecentSessions { get; } = new BindableCollection<MigrationSessionReport>();

        public bool HasRecentSessions => RecentSessions.Count > 0;

        /// <summary>True once the licence has been read and the task entries set from it.</summary>
        public bool IsPollingCompleted
        {
            get { return isPollingCompleted; }
            set { isPollingCompleted = value; NotifyOfPropertyChange(() => IsPollingCompleted); }
        }

        public bool IsLoadingRecentSessions
        {
            get { return isLoadingRecentSessions; }
            set { isLoadingRecentSessions = value; NotifyOfPropertyChange(() => IsLoadingRecentSessions); }
        }

        /// <summary>
        /// Reloads the recent sessions from the history store, newest first. With wait the caller's
        /// thread waits for the list; otherwise it fills in when read. A failing store leaves the
        /// list empty.
        /// </summary>
        public void ShowRecentMigrationSessions(bool wait)
        {
            var load = LoadRecentSessions();
            if (wait)
                load.GetAwaiter().GetResult();
        }

        private async Task LoadRecentSessions()
        {
            IsLoadingRecentSessions = true;
            try
            {
                var sessions = await MigrationHistoryManager.GetRecentMigrationSessionsAsync(RecentSessionsCount).ConfigureAwait(false);
                Execute.OnUIThread(() =>
                {
                    RecentSessions.Clear();
                    RecentSessions.AddRange(sessions);
                    NotifyOfPropertyChange(() => HasRecentSessions);
                });
            }
            catch (Exception ex)
            {
                MigrationHistoryManager.CyrenexBaseConfig?.Logger?.LogException(ex);
            }
            finally
            {
                IsLoadingRecentSessions = false;
            }
        }
    }
}
