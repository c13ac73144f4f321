/*
 * Plain data for a toast notification: a title, a message and a type. It can also carry an
 * OpenSMReportsMessage that bundles a security session report, the parent view model's id and a
 * button caption.
 */
using System;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;

namespace Cyrenex.SPMigrator.WPF.App.ToastNotfications
{
    public class Notification
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public NotificationType NotificationType { get; set; }
        public OpenSMReportsMessage OpenSMReportsMessage { get; set; }
    }

    public class OpenSMReportsMessage
    {
        public OpenSMReportsMessage()
        {
            // The caption defaults to "Open" unless a caller sets BtnName afterwards.
            BtnName = "Open";
        }

        public string BtnName { get; set; }

        public SecurityManagerSessionReport SecuritySessionReport { get; set; }

        public Guid ParentViewModelId { get; set; }
    }
}
