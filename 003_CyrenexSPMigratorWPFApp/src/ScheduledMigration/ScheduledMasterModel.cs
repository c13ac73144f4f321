/*
 * A bindable row model for one scheduled migration master entry, wrapping a ScheduleMasterItem
 * with display state: name, notes, status, checked and expanded flags, row-details visibility and
 * last run date. Each setter stores the value and then raises Caliburn.Micro's change
 * notification, even when the value is unchanged, so bound views refresh.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using System;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    public class ScheduledMasterModel : PropertyChangedBase
    {
        private bool isNotesEditing;
        private ScheduleMasterItem scheduleMasterItem;
        private string name;
        private string notes;
        private string status;
        /// <summary>
        /// Row details start collapsed; no code here links this to IsExpanded, so each one must be
        /// set on its own.
        /// </summary>
        private Visibility rowDetailsVisibility = Visibility.Collapsed;
        private bool isExpanded;
        private ScheduleMasterHomeViewModel scheduleMasterHomeViewModel;
        private bool isChecked;
        private DateTime lastRunDate;

        /// <summary>
        /// The public name IsNotesEdting differs from its field's spelling, and bindings must use
        /// it as written.
        /// </summary>
        public bool IsNotesEdting { get => isNotesEditing; set { isNotesEditing = value; NotifyOfPropertyChange(() => IsNotesEdting); } }

        public ScheduleMasterItem ScheduleMasterItem { get => scheduleMasterItem; set { scheduleMasterItem = value; NotifyOfPropertyChange(() => ScheduleMasterItem); } }

        public string Name { get => name; set { name = value; NotifyOfPropertyChange(() => Name); } }

        public string Notes { get => notes; set { notes = value; NotifyOfPropertyChange(() => Notes); } }

        public string Status { get => status; set { status = value; NotifyOfPropertyChange(() => Status); } }

        public Visibility RowDetailsVisibility { get => rowDetailsVisibility; set { rowDetailsVisibility = value; NotifyOfPropertyChange(() => RowDetailsVisibility); } }

        public bool IsExpanded { get => isExpanded; set { isExpanded = value; NotifyOfPropertyChange(() => IsExpanded); } }

        /// <summary>
        /// Back-reference to the home view model that holds this row.
        /// </summary>
        public ScheduleMasterHomeViewModel ScheduleMasterHomeViewModel { get => scheduleMasterHomeViewModel; set { scheduleMasterHomeViewModel = value; NotifyOfPropertyChange(() => ScheduleMasterHomeViewModel); } }

        public bool IsChecked { get => isChecked; set { isChecked = value; NotifyOfPropertyChange(() => IsChecked); } }

        /// <summary>
        /// Holds DateTime.MinValue until a value is assigned.
        /// </summary>
        public DateTime LastRunDate { get => lastRunDate; set { lastRunDate = value; NotifyOfPropertyChange(() => LastRunDate); } }
    }
}
