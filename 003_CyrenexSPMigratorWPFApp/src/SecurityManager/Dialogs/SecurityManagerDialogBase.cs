using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
using System;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    /// <summary>
    /// Base of the Security Manager's dialogs: a popup (DialogBase) whose action opens a session
    /// report before it runs and closes it after, and ends with toasts that open that report.
    /// </summary>
    public class SecurityManagerDialogBase : DialogBase
    {
        private readonly SMSession session = new SMSession();

        public SecurityManagerDialogBase(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory)
            : base(eventAggregator, migrationBaseFactory)
        {
        }

        public Task CreateReport(SecurityActionType actionType, SecuritySessionType sessionType = SecuritySessionType.Single)
        {
            session.CreateReport(MigrationConfig, actionType, sessionType);
            return Task.CompletedTask;
        }

        /// <summary>Whether the dialog acts on lists (and their items) rather than on sites.</summary>
        public bool IsListLevel { get; set; }

        /// <summary>How many report rows the running action has reported since CreateReport.</summary>
        public Task<int> GetSMTransferredItemsCount()
        {
            return Task.FromResult(MigrationConfig == null ? 0 : session.ReportItemsCount(MigrationConfig));
        }

        public Task UpdateReport()
        {
            session.UpdateReport(MigrationConfig);
            return Task.CompletedTask;
        }

        public void NotifySuccess(string message, string title, OpenSMReportsMessage reportsMessage = null)
        {
            session.Add(NotificationType.Information, message, title, reportsMessage);
        }

        public void NotifyError(Exception exception, string message, string title = null, OpenSMReportsMessage reportsMessage = null)
        {
            if (exception != null)
                MigrationConfig?.Logger?.LogException(exception);
            session.Add(NotificationType.Error, string.IsNullOrEmpty(message) ? exception?.Message ?? "An error occurred." : message, title ?? PopupTitle ?? "Security Manager", reportsMessage);
        }

        public void NotifyOperationCancelledMsg()
        {
            session.Add(NotificationType.Information, "The operation was cancelled.", PopupTitle ?? "Security Manager", null);
        }

        /// <summary>An error with no text of its own: logged, and a toast with the exception's message.</summary>
        public void NotifyError(Exception exception)
        {
            NotifyError(exception, exception?.Message ?? "An error occurred.", PopupTitle ?? "Security Manager");
        }

        /// <summary>The cancelled notice titled with the action's name.</summary>
        public void NotifyOperationCancelledMsg(string title, OpenSMReportsMessage reportsMessage = null)
        {
            session.Add(NotificationType.Information, "The operation was cancelled.", title ?? PopupTitle ?? "Security Manager", reportsMessage);
        }

        /// <summary>A cancelled action leaves the dialog free again.</summary>
        public void OperationCancelled()
        {
            IsBusy = false;
            IsLoading = false;
        }

        /// <summary>The action ended (done, failed or cancelled): the dialog is free again.</summary>
        public void OperationCompleted()
        {
            IsBusy = false;
            IsLoading = false;
        }

        /// <summary>Ends the dialog with Ok and no data (the caller reads the dialog's own state).</summary>
        public void Proceed()
        {
            Proceed(null);
        }

        public void NotifyInformation(string message, string title)
        {
            session.Add(NotificationType.Information, message, title, null);
        }

        /// <summary>
        /// An action needs at least one site (or list, at list level) chosen in the dialog's tree;
        /// on-premises web applications alone hold no site to act on. Tells the user when not.
        /// </summary>
        public bool IsAnyWebSelected(int selectedCount, bool isListLevel, bool isOnlyWebApplicationsSelected = false)
        {
            if (selectedCount > 0 && !isOnlyWebApplicationsSelected)
                return true;
            NotifyInformation(isListLevel ? "Please select at least one list" : "Please select at least one site", "Information");
            ShowNotification();
            return false;
        }

        /// <summary>The action is done: the dialog ends with Ok so its opener reloads what it shows.</summary>
        public void CloseOnComplete()
        {
            OperationCompleted();
            Proceed(null);
        }

        /// <summary>Shows the toasts gathered since the last call.</summary>
        public void ShowNotification()
        {
            session.Show();
        }
    }
}
