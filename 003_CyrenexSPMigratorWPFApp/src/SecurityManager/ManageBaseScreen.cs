/*
 * Base of the Security Manager panes: it holds the pane's busy, search and empty-list state and
 * runs an action's report and toasts through a private SMSession. A derived pane sets
 * MigrationConfig, calls InitializeCancellationToken and CreateReport before an action, then
 * UpdateReport, NotifySuccess or NotifyError (or NotifyOperationCancelledMsg) and finally
 * ShowNotification. The session stores the report start row and queues toasts between these calls,
 * so that order matters: toasts stay queued until ShowNotification, and UpdateReport takes only
 * rows added after CreateReport.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>
    /// Base of the Security Manager's panes (a site's lists, its groups): the site they show
    /// (SelectedSite), the connection, the screen they belong to (ParentId), busy/search/empty
    /// state, and an action's session report and toasts.
    /// </summary>
    public abstract class ManageBaseScreen : Screen
    {
        /// <summary>
        /// Each pane has its own session, so its start row and queued toasts are separate from
        /// other panes and dialogs.
        /// </summary>
        private readonly SMSession session = new SMSession();
        private bool isBusy, hasItems, isSearchEnabled;
        private string noItemsMsg, searchText;

        protected ManageBaseScreen(IEventAggregator eventAggregator, Connection connection)
        {
            EventAggregator = eventAggregator;
            Connection = connection;
        }

        protected IEventAggregator EventAggregator { get; }
        protected Connection Connection { get; set; }
        protected IMigrationBaseFactory MigrationBaseFactory { get; set; }
        protected MigrationConfigPackage MigrationConfig { get; set; }
        protected IMetroDialogManager DialogManager { get; set; }
        public Resource SelectedSite { get; set; }

        /// <summary>The screen (SiteMangementViewModel) the pane belongs to; its messages carry it.</summary>
        public Guid ParentId { get; set; }
        public Guid ViewModelId { get; protected set; }

        /// <summary>
        /// These setters raise a change notice on every set, even when the value is unchanged.
        /// </summary>
        public bool IsBusy { get { return isBusy; } set { isBusy = value; NotifyOfPropertyChange(() => IsBusy); } }
        public bool HasItems { get { return hasItems; } set { hasItems = value; NotifyOfPropertyChange(() => HasItems); } }
        public string NoItemsMsg { get { return noItemsMsg; } set { noItemsMsg = value; NotifyOfPropertyChange(() => NoItemsMsg); } }
        public string SearchText { get { return searchText; } set { searchText = value; NotifyOfPropertyChange(() => SearchText); } }
        public bool IsSearchEnabled { get { return isSearchEnabled; } set { isSearchEnabled = value; NotifyOfPropertyChange(() => IsSearchEnabled); } }

        /// <summary>A new cancellation source for the action about to start.</summary>
        protected void InitializeCancellationToken()
        {
            // Each action gets a new source, because a source that was cancelled stays cancelled;
            // reusing it would cancel the next action at once. MigrationConfig must not be null
            // here.
            MigrationConfig.cts = new CancellationTokenSource();
            MigrationConfig.CancellationToken = MigrationConfig.cts.Token;
        }

        /// <summary>A cancelled action leaves the pane free again.</summary>
        protected void OperationCancelled()
        {
            // Only IsBusy is reset; the cancelled toast needs NotifyOperationCancelledMsg followed
            // by ShowNotification.
            IsBusy = false;
        }

        protected void NotifyOperationCancelledMsg()
        {
            session.Add(NotificationType.Information, "The operation was cancelled.", DisplayName ?? "Security Manager", null);
        }

        protected Task CreateReport(SecurityActionType actionType, SecuritySessionType sessionType = SecuritySessionType.Single)
        {
            // Stores the current SMReportItems count as this action's first row (with 5 rows
            // already present, rows from index 5 on belong to it) and replaces
            // config.SecurityMangerReport.
            session.CreateReport(MigrationConfig, actionType, sessionType);
            return Task.CompletedTask;
        }

        protected Task UpdateReport()
        {
            // Does nothing when there is no report or it already has an EndTime, so a second call
            // keeps the first result.
            session.UpdateReport(MigrationConfig);
            return Task.CompletedTask;
        }

        protected void NotifySuccess(string message, string title, OpenSMReportsMessage reportsMessage = null)
        {
            session.Add(NotificationType.Information, message, title, reportsMessage);
        }

        protected void NotifyError(Exception exception, string message, string title, OpenSMReportsMessage reportsMessage = null)
        {
            if (exception != null)
                MigrationConfig?.Logger?.LogException(exception);
            // The message and title are used as given, with no fallback text.
            session.Add(NotificationType.Error, message, title, reportsMessage);
        }

        /// <summary>Shows the toasts gathered since the last call.</summary>
        protected void ShowNotification()
        {
            // The queue is cleared before the toast manager is resolved; if resolving fails, the
            // queued toasts are dropped.
            session.Show();
        }
    }
}
