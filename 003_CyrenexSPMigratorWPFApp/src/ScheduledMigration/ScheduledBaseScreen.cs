using Autofac;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.MigrateContent;
using Newtonsoft.Json;
using System;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    /// <summary>
    /// Base of the screen that runs (or shows a past run of) a scheduled job. The job (ScheduledItem)
    /// carries the run's settings as it was scheduled (its MigrationConfig JSON, read into
    /// ScheduledConfig); the screen keeps the run's tallies for its status bar and tells the user
    /// when the run starts and ends.
    /// </summary>
    public class ScheduledBaseScreen : MigrationBaseScreen, IDisposable
    {
        private ScheduledItem scheduledItem;
        private ScheduledHistory scheduledHistory;
        private string progressMessage;
        private string status;
        private int success;
        private int warning;
        private int error;
        private int partiallyCopied;

        public ScheduledBaseScreen(ILifetimeScope scope, IMigrationHistoryManager migrationHistoryManager, IEventAggregator eventAggregator,
            IMetroDialogManager dialogManager)
            : base(scope, scope.Resolve<IConnectionManager>(), dialogManager, migrationHistoryManager, eventAggregator)
        {
            EventAggregator.Subscribe(this);
        }

        /// <summary>The job this screen runs or shows; its stored settings become ScheduledConfig.</summary>
        public ScheduledItem ScheduledItem
        {
            get => scheduledItem;
            set
            {
                scheduledItem = value;
                ScheduledConfig = string.IsNullOrEmpty(value?.MigrationConfig)
                    ? new MigrationConfigPackage()
                    : JsonConvert.DeserializeObject<MigrationConfigPackage>(value.MigrationConfig);
                MigrationModule = value?.MigrationModule ?? MigrationModule;
                DisplayName = value?.Name;
                NotifyOfPropertyChange(() => ScheduledItem);
            }
        }

        /// <summary>The run shown: the one this screen started, or a past run opened from the job's history.</summary>
        public ScheduledHistory ScheduledHistory
        {
            get => scheduledHistory;
            set { scheduledHistory = value; NotifyOfPropertyChange(() => ScheduledHistory); }
        }

        /// <summary>The run's settings as the job was scheduled (connections, template, mappings, webs).</summary>
        public MigrationConfigPackage ScheduledConfig { get; private set; } = new MigrationConfigPackage();

        public Connection SourceConnection => ScheduledConfig?.SourceConnection;

        public Connection DestinationConnection => ScheduledConfig?.DestinationConnection;

        /// <summary>The Slack workspace a Slack job reads from.</summary>
        public SlackConnection SourceSlackConnection { get; set; }

        /// <summary>The report of the run shown.</summary>
        public MigrationReport CurrentSession
        {
            get => CurrentMigrationSession;
            set { CurrentMigrationSession = value; NotifyOfPropertyChange(() => CurrentSession); }
        }

        /// <summary>The master job (a Teams plan) the job belongs to; 0 when it runs on its own.</summary>
        public int MasterJobId { get; set; }

        public string ProgressMessage
        {
            get => progressMessage;
            set { progressMessage = value; NotifyOfPropertyChange(() => ProgressMessage); }
        }

        /// <summary>The status bar's summary of the tallies (PrepareStatus).</summary>
        public string Status
        {
            get => status;
            set { status = value; NotifyOfPropertyChange(() => Status); }
        }

        public int Success
        {
            get => success;
            set { success = value; NotifyOfPropertyChange(() => Success); }
        }

        public int Warning
        {
            get => warning;
            set { warning = value; NotifyOfPropertyChange(() => Warning); }
        }

        public int Error
        {
            get => error;
            set { error = value; NotifyOfPropertyChange(() => Error); }
        }

        public int PartiallyCopied
        {
            get => partiallyCopied;
            set { partiallyCopied = value; NotifyOfPropertyChange(() => PartiallyCopied); }
        }

        /// <summary>
        /// A run starts: a fresh cancellation source for the run (the config takes it afterwards),
        /// the screen busy and in progress, the tallies cleared and the job marked running.
        /// </summary>
        protected void NotifyMigrationStarted()
        {
            PrepareForMigration();
            IsBusy = true;
            Success = Warning = Error = PartiallyCopied = 0;
            ProgressMessage = "Migration started";
            TabToolTip = ScheduledItem?.Name;
            if (ScheduledItem != null)
                ScheduledItem.MigrationStatus = ScheduledMigrationStatus.Running;
            PrepareStatus();
        }

        /// <summary>The status bar follows the run's report tallies.</summary>
        protected void UpdateUI()
        {
            var report = MigrationConfig?.Report;
            if (report == null)
                return;
            Success = report.Success;
            Warning = report.Warning;
            Error = report.Error;
            PartiallyCopied = report.PartiallyCopied;
            PrepareStatus();
        }

        /// <summary>Writes the tallies into the status bar's line.</summary>
        protected void PrepareStatus()
        {
            Status = $"Success: {Success}  Warnings: {Warning}  Errors: {Error}  Partially copied: {PartiallyCopied}";
        }

        /// <summary>The run's end, shown over the screen: the completion dialog with the report's tallies.</summary>
        protected void ShowMigrationCompleteDialog()
        {
            ShowMigrationCompletionDialog(ActionType);
        }

        /// <summary>Stops a run still going and releases what the screen holds.</summary>
        public void Dispose()
        {
            CancelMigration();
        }

        /// <summary>The run tab's Cancel: stops a run still going; the run's own cancel path records it.</summary>
        public void CancelMigration()
        {
            try
            {
                if (IsMigrationInProgress && CancelSource != null && !CancelSource.IsCancellationRequested)
                    CancelSource.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The run's source was already released.
            }
        }
    }
}
