using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
using Notification = Cyrenex.SPMigrator.SKModels.Notifications.Notification;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications.NotificationManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager
{
    /// <summary>
    /// What the Security Manager's screens and dialogs share around an action: its session report
    /// (opened before the action, closed after it with the rows reported meanwhile) and the toasts
    /// it ends with. Toasts are gathered while the action runs and shown together by Show.
    /// </summary>
    internal class SMSession
    {
        private readonly List<Notification> pending = new List<Notification>();
        private int firstReportRow;

        public void CreateReport(MigrationConfigPackage config, SecurityActionType actionType, SecuritySessionType sessionType)
        {
            firstReportRow = config.SMReportItems.Count;
            config.SecurityMangerReport = new SecurityManagerSessionReport
            {
                Id = Guid.NewGuid(),
                ActionType = actionType,
                SessionType = sessionType,
                StartTime = DateTime.Now
            };
        }

        /// <summary>Closes the running report: its end time and the rows reported since CreateReport.</summary>
        public void UpdateReport(MigrationConfigPackage config)
        {
            var report = config.SecurityMangerReport;
            if (report == null || report.EndTime != null)
                return;
            report.EndTime = DateTime.Now;
            report.Items = config.SMReportItems.Skip(firstReportRow).ToList();
        }

        /// <summary>Rows reported since CreateReport (the running action's rows).</summary>
        public int ReportItemsCount(MigrationConfigPackage config)
        {
            return Math.Max(0, config.SMReportItems.Count - firstReportRow);
        }

        public void Add(NotificationType type, string message, string title, OpenSMReportsMessage reportsMessage)
        {
            pending.Add(new Notification
            {
                Id = Guid.NewGuid(),
                Title = title,
                Message = message,
                NotificationType = type,
                ModuleType = NotificationModuleType.SecurityManager,
                Time = DateTime.Now,
                OpenSMReportsMessage = reportsMessage,
                DummySMReportMessage = reportsMessage?.SecuritySessionReport == null ? null
                    : new DummySMReportMessage { SecuritySessionReport = reportsMessage.SecuritySessionReport }
            });
        }

        public void Show()
        {
            var notifications = pending.ToList();
            pending.Clear();
            INotificationManager manager = null;
            try { manager = IoC.Get<INotificationManager>(); } catch (Exception) { }
            foreach (var notification in notifications)
                manager?.NotifyToast(notification);
        }
    }
}
