using System;

namespace Cyrenex.SPMigrator.SKModels.Notifications
{
    /// <summary>
    /// A notification kept in the program's notification history. Id is given when it is first
    /// saved; IsRead is set once its toast is seen.
    /// </summary>
    public class Notification
    {
        public Guid Id { get; set; }

        public bool IsRead { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public NotificationType NotificationType { get; set; }

        public NotificationModuleType ModuleType { get; set; }

        /// <summary>When the notification was raised (local time).</summary>
        public DateTime Time { get; set; }

        /// <summary>The security manager report the toast's button opens, when there is one.</summary>
        public DummySMReportMessage DummySMReportMessage { get; set; }

        /// <summary>
        /// The message the toast's Open button publishes when the notification names no session
        /// report (the app's OpenSMReportsMessage); null for a toast without that button.
        /// </summary>
        public object OpenSMReportsMessage { get; set; }

        /// <summary>The side (source or destination) whose connection the notice is about.</summary>
        public ExplorerPosition ExplorerPosition { get; set; }

        /// <summary>The master job and the scheduled job a scheduling notice is about (0 when none).</summary>
        public int MasterJobId { get; set; }

        public int ScheduledItemId { get; set; }

        /// <summary>The record the notice is about (a governance job's user id).</summary>
        public string RecordId { get; set; }

        /// <summary>The job signs in to Microsoft 365 rather than to a SharePoint site.</summary>
        public bool IsMicrosoftConnection { get; set; }
    }
}
