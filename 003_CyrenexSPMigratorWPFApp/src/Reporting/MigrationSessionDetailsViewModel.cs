using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Reporting
{
    /// <summary>
    /// The report pane of a run: the session's report (its tallies) and its rows, read from the
    /// history store by the session's id. A running session is re-read each time its screen comes
    /// forward (PopulateSessionDetailsAsync) or its report tab is opened (RefreshReport).
    /// </summary>
    public class MigrationSessionDetailsViewModel : Screen
    {
        /// <summary>The row outcomes the pane lists, in this order.</summary>
        private static readonly ItemMigrationStatus[] ListedStatuses =
        {
            ItemMigrationStatus.Failed, ItemMigrationStatus.Warning, ItemMigrationStatus.PartialSuccess,
            ItemMigrationStatus.Success, ItemMigrationStatus.Cancelled, ItemMigrationStatus.Migrating
        };

        private readonly IMigrationHistoryManager migrationHistoryManager;
        private MigrationReport migrationSessionReport;
        private BindableCollection<TransferredItem> transferredItems = new BindableCollection<TransferredItem>();
        private bool isBusy;

        public MigrationSessionDetailsViewModel(IMigrationHistoryManager migrationHistoryManager, IEventAggregator eventAggregator)
        {
            this.migrationHistoryManager = migrationHistoryManager;
            EventAggregator = eventAggregator;
        }

        public IEventAggregator EventAggregator { get; }

        /// <summary>The session shown.</summary>
        public Guid SessionId { get; set; }

        public bool IsTurbo { get; set; }

        public MigrationReport MigrationSessionReport
        {
            get => migrationSessionReport;
            set { migrationSessionReport = value; NotifyOfPropertyChange(() => MigrationSessionReport); }
        }

        /// <summary>The session's rows, failures first.</summary>
        public BindableCollection<TransferredItem> TransferredItems
        {
            get => transferredItems;
            set { transferredItems = value; NotifyOfPropertyChange(() => TransferredItems); }
        }

        public bool IsBusy
        {
            get => isBusy;
            set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); }
        }

        /// <summary>Reads the session's report and rows again; a session not saved yet shows nothing.</summary>
        public async Task PopulateSessionDetailsAsync()
        {
            if (SessionId == Guid.Empty)
                return;
            IsBusy = true;
            try
            {
                var report = await migrationHistoryManager.GetMigrationReportAsync(SessionId);
                if (report != null)
                    MigrationSessionReport = report;
                var rows = new List<TransferredItem>();
                foreach (var status in ListedStatuses)
                    rows.AddRange(await migrationHistoryManager.GetAllTransferredItemDetailsAsync(SessionId, status));
                TransferredItems = new BindableCollection<TransferredItem>(rows.OrderBy(r => Array.IndexOf(ListedStatuses, r.Status)).ThenBy(r => r.Date));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>The report tab was opened: its content is read again.</summary>
        public async void RefreshReport()
        {
            try
            {
                await PopulateSessionDetailsAsync();
            }
            catch (Exception ex)
            {
                Cyrenex.SPMigrator.Helper.Logger.SKLogger.Log(ex, "The session report could not be read.");
            }
        }
    }
}
