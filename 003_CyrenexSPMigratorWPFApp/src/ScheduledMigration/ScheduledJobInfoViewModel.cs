/*
 * View-model types for scheduled migration jobs, built on Caliburn.Micro's PropertyChangedBase so
 * that bound WPF views refresh when properties change. ScheduledJobInfoViewModel groups one named
 * job's scheduled items, in-progress history entries and completed history entries.
 * ScheduledItemViewModel wraps one ScheduledItem together with row-level UI flags. Most property
 * setters raise a change notification after storing the value. The exceptions are the
 * auto-properties rawScheduledJobs and ConnectionPosition, which notify nothing.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    public class ScheduledJobInfoViewModel : PropertyChangedBase
    {
        private string jobName;
        public string JobName
        {
            get { return jobName; }
            set { jobName = value; NotifyOfPropertyChange(() => JobName); }
        }

        /// <summary>
        /// Starts true, so a new job group shows expanded until something sets this to false.
        /// </summary>
        private bool isExpanded = true;
        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; NotifyOfPropertyChange(()=> IsExpanded); }
        }

        /// <summary>
        /// A plain List that raises no notifications, so bindings see neither its edits nor its
        /// replacement, unlike ScheduledJobs.
        /// </summary>
        public List<ScheduledItemViewModel> rawScheduledJobs { get; set; } = new List<ScheduledItemViewModel>();
        private BindableCollection<ScheduledItemViewModel> scheduledJobs = new BindableCollection<ScheduledItemViewModel>();
        /// <summary>
        /// The setter notifies only when the whole collection is replaced; adds and removes are
        /// reported by the BindableCollection itself.
        /// </summary>
        public BindableCollection<ScheduledItemViewModel> ScheduledJobs
        {
            get { return scheduledJobs; }
            set { scheduledJobs = value; NotifyOfPropertyChange(() => ScheduledJobs); }
        }

        private BindableCollection<ScheduledHistoryView> inProgressJobs = new BindableCollection<ScheduledHistoryView>();
        public BindableCollection<ScheduledHistoryView> InProgressJobs
        {
            get { return inProgressJobs; }
            set { inProgressJobs = value; NotifyOfPropertyChange(() => InProgressJobs); }
        }

        private BindableCollection<ScheduledHistoryView> completedJobs = new BindableCollection<ScheduledHistoryView>();
        public BindableCollection<ScheduledHistoryView> CompletedJobs
        {
            get { return completedJobs; }
            set { completedJobs = value; NotifyOfPropertyChange(() => CompletedJobs); }
        }

        /// <summary>
        /// A stored flag only; nothing here derives it from CompletedJobs, so callers must keep it
        /// in step.
        /// </summary>
        private bool hasMoreCompletedJob;
        public bool HasMoreCompletedJob
        {
            get { return hasMoreCompletedJob; }
            set { hasMoreCompletedJob = value; NotifyOfPropertyChange(() => HasMoreCompletedJob); }
        }

    }

    /// <summary>
    /// State for one row: the wrapped ScheduledItem plus menu, selection, queue and authentication
    /// flags the view binds to.
    /// </summary>
    public class ScheduledItemViewModel : PropertyChangedBase
    {

        bool isMenuButtonChecked = false;
        private ScheduledItem scheduledItem;
        private bool isBrowserAuth;
        private bool isCookiesExpired;
        bool isChecked;
        bool isInQueue;
        /// <summary>
        /// Replacing the item notifies only for this property; changes made inside the
        /// ScheduledItem are not relayed by this wrapper.
        /// </summary>
        public ScheduledItem ScheduledItem
        {
            get { return scheduledItem; }
            set { scheduledItem = value; NotifyOfPropertyChange(() => ScheduledItem); }
        }

        public bool IsMenuButtonChecked
        {
            get { return isMenuButtonChecked; }
            set { isMenuButtonChecked = value; NotifyOfPropertyChange(() => IsMenuButtonChecked); }
        }

        public bool IsBrowserAuth
        {
            get { return isBrowserAuth; }
            set { isBrowserAuth = value; NotifyOfPropertyChange(() => IsBrowserAuth); }
        }

        public bool IsCookiesExpired
        {
            get { return isCookiesExpired; }
            set { isCookiesExpired = value; NotifyOfPropertyChange(() => IsCookiesExpired); }
        }

        /// <summary>
        /// An auto-property with no change notification, so a value assigned after binding will not
        /// reach the view.
        /// </summary>
        public ConnectionPosition ConnectionPosition { get; set; }

        public bool IsChecked
        {
            get { return isChecked;}
            set { isChecked = value; NotifyOfPropertyChange(()=> IsChecked); }
        }

        public bool IsInQueue
        {
            get { return isInQueue; }
            set 
            {
                isInQueue = value;
                NotifyOfPropertyChange(() => IsInQueue);
            }
        }

        
    }
}
