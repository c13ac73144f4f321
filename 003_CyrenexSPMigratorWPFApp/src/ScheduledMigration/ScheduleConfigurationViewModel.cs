/*
 * Holds the settings of one migration schedule for a WPF screen: its name, its interval, a
 * one-time date, a start/end window and one settings object per interval, and raises a change
 * notification on each edit. ScheduleConfig turns the settings object for the chosen interval into
 * JSON. The constructor that takes a ScheduledItem turns that JSON back into the matching object.
 * The GetScheduledItemsAsync overloads and FetchMasterJobsAsync resolve IMigrationHistoryManager
 * through IoC and fill the parent pickers, each with a "Select" entry of Id 0 first. They then
 * preselect the parent remembered from the edited item, so they belong after construction.
 * Choosing a real parent turns off date entry, and IsValidDate then treats the schedule as never
 * overdue.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.Services.ScheduledMigration;
using Cyrenex.SPMigrator.SKModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.ScheduledMigration
{
    public class ScheduleConfigurationViewModel : PropertyChangedBase
    {
        private string scheduleName;
        public string ScheduleName
        {
            get { return scheduleName; }
            set
            {
                scheduleName = value;
                NotifyOfPropertyChange(() => ScheduleName);
            }
        }
        private BindableCollection<ScheduledItem> scheduleditems;
        public BindableCollection<ScheduledItem> Scheduleditems
        {
            get { return scheduleditems; }
            set
            {
                scheduleditems = value;
                NotifyOfPropertyChange(() => Scheduleditems);
            }
        }
        private bool isDateEnabled;
        /// <summary>
        /// Turning dates off also clears IsOverDue, so a schedule that waits on a parent never
        /// shows as overdue.
        /// </summary>
        public bool IsDateEnablded
        {
            get { return isDateEnabled; }
            set
            {
                isDateEnabled = value;
                if (!value)
                {
                    IsOverDue = false;
                }
                NotifyOfPropertyChange(() => IsDateEnablded);
            }
        }
        private DateTime scheduledDate;
        public DateTime ScheduledDate
        {
            get { return scheduledDate; }
            set
            {
                scheduledDate = value;
                // Only the side effect matters here: IsValidDate refreshes IsOverDue against the
                // current interval, and its return value is dropped.
                _ = IsValidDate();
                NotifyOfPropertyChange(() => ScheduledDate);

            }
        }

        private ScheduleInterval selectedInterval;
        public ScheduleInterval SelectedInterval
        {
            get { return selectedInterval; }
            set
            {
                selectedInterval = value;
                NotifyOfPropertyChange(() => SelectedInterval);
                // Every interval change resets StartFrom, and that includes the change made in the
                // ScheduledItem constructor. This is why that constructor restores the saved
                // StartFrom and EndsOn only after setting SelectedInterval.
                SelectionIntervalChanged();
                NotifyOfPropertyChange(() => CanStartFrom);
            }
        }
        public Visibility CanStartFrom => SelectedInterval == ScheduleInterval.None ? Visibility.Collapsed : Visibility.Visible;
        private DateTime startFrom;
        public DateTime StartFrom
        {
            get { return startFrom; }
            set
            {
                startFrom = value;
                // Keeps the window from turning inside out. Example: with EndsOn at 09:00, setting
                // StartFrom to 10:00 also moves EndsOn to 10:00.
                if (value > EndsOn)
                    EndsOn = value;
                NotifyOfPropertyChange(() => StartFrom);
            }
        }
        private DateTime endsOn;
        public DateTime EndsOn
        {
            get { return endsOn; }
            set
            {
                // An end earlier than StartFrom is not stored. ChangeEndsTime sets this property
                // again with StartFrom, which passes the check and does the notification. Example:
                // StartFrom 10:00 and a requested 09:30 end stores 10:00.
                if (value >= StartFrom)
                {
                    endsOn = value;
                    _ = IsValidDate();
                    NotifyOfPropertyChange(() => EndsOn);
                }
                else
                {
                    ChangeEndsTime();
                };

            }
        }
        void ChangeEndsTime()
        {
            EndsOn = StartFrom;
        }
        private ScheduledItem scheduleParent;
        public ScheduledItem ScheduleParent
        {
            get { return scheduleParent; }
            set
            {
                scheduleParent = value;
                // A parent with Id above 0 turns date entry off. A null parent or the "Select"
                // entry (Id 0) leaves it on.
                IsDateEnablded = value == null || !(value.Id > 0);
                NotifyOfPropertyChange(() => ScheduleParent);
            }
        }
        /// <summary>
        /// Set only in the constructor, to two minutes past the moment of construction.
        /// </summary>
        public DateTime DatePickerMinDate { get; set; }

        public Daily Daily
        {
            get { return daily; }
            set
            {
                daily = value;
                NotifyOfPropertyChange(() => Daily);
            }
        }
        public Weekly Weekly
        {
            get { return weekly; }
            set
            {
                weekly = value;
                NotifyOfPropertyChange(() => Weekly);
            }
        }
        public Monthly Monthly
        {
            get { return monthly; }
            set
            {
                monthly = value;
                NotifyOfPropertyChange(() => Monthly);
            }
        }
        public Hourly Hourly
        {
            get { return hourly; }
            set
            {
                hourly = value;
                NotifyOfPropertyChange(() => Hourly);
            }
        }
        public OneTime OneTime
        {
            get { return oneTime; }
            set
            {
                oneTime = value;
                NotifyOfPropertyChange(() => OneTime);
            }
        }
        /// <summary>
        /// These private auto-properties are the storage behind the public interval properties
        /// above. Those public properties read and write them and add the notification.
        /// </summary>
        private Daily daily { get; set; }
        private Weekly weekly { get; set; }
        private Monthly monthly { get; set; }
        private Hourly hourly { get; set; }
        private OneTime oneTime { get; set; }
        /// <summary>
        /// The default branch returns an empty string for any interval without a case, such as
        /// Custom.
        /// </summary>
        public string ScheduleConfig
        {
            get
            {
                switch (SelectedInterval)
                {
                    case ScheduleInterval.Daily:
                        return JsonConvert.SerializeObject(Daily);
                    case ScheduleInterval.Monthly:
                        return JsonConvert.SerializeObject(Monthly);
                    case ScheduleInterval.None:
                        // Reading this property writes the parent into OneTime. The Teams master
                        // parent takes precedence over ScheduleParent. SchduleDate is copied only
                        // when no real parent (Id > 0) is chosen.
                        if (IsTeamsModule && ScheduleMasterParent != null && ScheduleMasterParent.Id > 0)
                        {
                            OneTime.ParentId = ScheduleMasterParent.Id;
                            OneTime.ParentName = ScheduleMasterParent.Title;
                        }
                        else if (ScheduleParent != null && ScheduleParent.Id > 0)
                        {
                            OneTime.ParentId = ScheduleParent.Id;
                            OneTime.ParentName = ScheduleParent.Title;
                        }
                        else
                        {
                            OneTime.ParentId = 0;
                            OneTime.ParentName = string.Empty;
                            OneTime.SchduleDate = ScheduledDate;
                        }
                        return JsonConvert.SerializeObject(OneTime);
                    case ScheduleInterval.Weekly:
                        return JsonConvert.SerializeObject(Weekly);
                    case ScheduleInterval.Hourly:
                        return JsonConvert.SerializeObject(Hourly);
                    default:
                        return string.Empty;
                }
            }
        }
        /// <summary>
        /// Stays 0 for a new schedule. When editing, it holds the edited item's Id so the item is
        /// left out of its own parent choices.
        /// </summary>
        private int _scheduledItemId { get; set; }

        private List<ScheduleInterval> intervals;
        public List<ScheduleInterval> Intervals
        {
            get { return intervals; }
            set
            {
                intervals = value;
                NotifyOfPropertyChange(() => Intervals);
            }
        }
        /// <summary>
        /// The parent Id read from the edited item. The list loaders use it to preselect that
        /// parent once their lists are filled.
        /// </summary>
        private int _parentId;
        private List<int> itemIds;
        public List<int> ItemIds { get => itemIds; set => itemIds = value; }
        public ScheduleConfigurationViewModel()
        {
            // C# assigns from right to left. EndsOn gets the value first while StartFrom is still
            // DateTime.MinValue, so EndsOn passes its "not before StartFrom" check. StartFrom then
            // equals EndsOn and does not push it.
            DatePickerMinDate = ScheduledDate = StartFrom = EndsOn = DateTime.Now.AddMinutes(2);
            Daily = new Daily();
            Weekly = new Weekly();
            Monthly = new Monthly();
            Hourly = new Hourly();
            OneTime = new OneTime();

            // Custom is never offered as a choice; each interval is offered once (the enum's other
            // names of a value, e.g. Once and Date for None, come back from GetValues as well).
            Intervals = Enum.GetValues(typeof(ScheduleInterval)).Cast<ScheduleInterval>().Where(s => s != ScheduleInterval.Custom).Distinct().ToList();
            // This also runs SelectionIntervalChanged, so StartFrom becomes the current time,
            // which is earlier than EndsOn.
            SelectedInterval = ScheduleInterval.None;
            _scheduledItemId = 0;
            IsEnableScheduleAfterOption = true;
        }
        /// <summary>
        /// Runs the default constructor first, so every interval object already exists before one
        /// of them is replaced with the deserialized one.
        /// </summary>
        public ScheduleConfigurationViewModel(ScheduledItem scheduledItem) : this()
        {
            _scheduledItemId = scheduledItem.Id;
            ScheduleName = scheduledItem.Name;
            SelectedInterval = scheduledItem.ScheduleInterval;

            switch (SelectedInterval)
            {
                case ScheduleInterval.Daily:
                    // The ?? fallback covers config JSON that deserializes to null, such as the
                    // literal "null". In that case a fresh settings object is used.
                    Daily = JsonConvert.DeserializeObject<Daily>(scheduledItem.ScheduleConfig) ?? new Daily();
                    break;
                case ScheduleInterval.Monthly:
                    Monthly = JsonConvert.DeserializeObject<Monthly>(scheduledItem.ScheduleConfig) ?? new Monthly();
                    break;
                case ScheduleInterval.None:
                    // Only the one-time case checks for empty or null config before deserializing.
                    // An empty value gives a fresh OneTime.
                    OneTime = (!string.IsNullOrEmpty(scheduledItem.ScheduleConfig)) ? JsonConvert.DeserializeObject<OneTime>(scheduledItem.ScheduleConfig) ?? new OneTime()
                        : new OneTime();
                    break;
                case ScheduleInterval.Weekly:
                    Weekly = JsonConvert.DeserializeObject<Weekly>(scheduledItem.ScheduleConfig) ?? new Weekly();
                    break;
                case ScheduleInterval.Hourly:
                    Hourly = JsonConvert.DeserializeObject<Hourly>(scheduledItem.ScheduleConfig) ?? new Hourly();

                    break;
                default:
                    break;
            }
            ScheduledDate = scheduledItem.ScheduledDate;
            // StartFrom is restored before EndsOn. A saved end that lies before the saved start is
            // then clamped up to the start by the EndsOn setter.
            StartFrom = scheduledItem.StartsFrom;
            EndsOn = scheduledItem.EndsOn;
            _parentId = scheduledItem.ParentId;
            // A job whose parent is a master job cannot choose a "schedule after" parent.
            IsEnableScheduleAfterOption = !scheduledItem.IsParentJobIsMasterJob;
        }
        /// <summary>
        /// Daily, weekly and monthly schedules start at midnight today. Every other interval starts
        /// at the current time. Example: picking Weekly at 14:35 sets StartFrom to today 00:00.
        /// </summary>
        void SelectionIntervalChanged()
        {
            switch (selectedInterval)
            {
                case ScheduleInterval.Daily:
                case ScheduleInterval.Weekly:
                case ScheduleInterval.Monthly:
                    StartFrom = DateTime.Today.Date;
                    break;
                default:
                    StartFrom = DateTime.Now;
                    break;
            }
        }
        /// <summary>
        /// TeamsChat is not in this list, so it counts as a non-Teams module here.
        /// </summary>
        public void SetIsTeamsModule(MigrationModule migrationModule)
        {
            switch (migrationModule)
            {
                case MigrationModule.TeamsConversations:
                case MigrationModule.TeamsFiles:
                case MigrationModule.TeamsTab:
                case MigrationModule.TeamsPost:
                case MigrationModule.TeamsPlanner:
                    IsTeamsModule = true;
                    break;
                default:
                    IsTeamsModule = false;
                    break;
            }
        }
        /// <summary>
        /// TeamsPost and TeamsPlanner use master jobs as parents. Every other module uses queued
        /// one-time items of the same module, limited to the given ids.
        /// </summary>
        public async Task GetScheduledItemsAsync(MigrationModule migrationModule, List<int> ids, bool isParentJobIsMaster = false)
        {
            SetIsTeamsModule(migrationModule);
            if (migrationModule == MigrationModule.TeamsPost || migrationModule == MigrationModule.TeamsPlanner)
            {
                // Inside this branch the expression is always true, so the option is always
                // enabled for these two modules.
                IsEnableScheduleAfterOption = migrationModule == MigrationModule.TeamsPost || migrationModule == MigrationModule.TeamsPlanner;
                await FetchMasterJobsAsync(migrationModule);
            }
            else
            {
                // Keeps the constructor's restriction for a job whose parent is a master job.
                IsEnableScheduleAfterOption = IsEnableScheduleAfterOption && !isParentJobIsMaster;
                // This overrides what SetIsTeamsModule just set, so ScheduleConfig takes the
                // parent from ScheduleParent for TeamsConversations, TeamsFiles and TeamsTab.
                IsTeamsModule = false;
                var migrationHistoryManager = IoC.Get<IMigrationHistoryManager>();
                var listofScheduledTasks = await migrationHistoryManager.GetSchedduledItemsAsync(migrationModule, ScheduledMigrationStatus.OnQueue, ids);
                Scheduleditems = new BindableCollection<ScheduledItem>(
                    listofScheduledTasks.Where(s => s.ScheduleInterval == ScheduleInterval.None && (_scheduledItemId == 0 || s.Id != _scheduledItemId)));

                Scheduleditems.Insert(0, new ScheduledItem { Name = "Select", Id = 0 });
                if (_parentId > 0)
                {
                    var dbItem = await migrationHistoryManager.GetScheduledItemAsync(_parentId);
                    // When the saved parent is not in the filtered list, the item read directly
                    // from the store is selected. If that read gives null, date entry stays on.
                    ScheduleParent = Scheduleditems.FirstOrDefault(s => s.Id == _parentId) ?? dbItem;
                    // Set without a change notification, since CanShowErrorMsg is a plain
                    // auto-property.
                    CanShowErrorMsg = false;
                }
                else ScheduleParent = Scheduleditems.First();
            }
        }
        /// <summary>
        /// Same flow as the overload above, except it searches queued items of every module and
        /// keeps only the modules that IsSPModule accepts.
        /// </summary>
        public async Task GetScheduledItemsAsync()
        {
            var migrationHistoryManager = IoC.Get<IMigrationHistoryManager>();
            var listofScheduledTasks = await migrationHistoryManager.GetAllScheduledItemsAsync(ScheduledMigrationStatus.OnQueue);
            Scheduleditems = new BindableCollection<ScheduledItem>(
                listofScheduledTasks.Where(s => IsSPModule(s.MigrationModule) && s.ScheduleInterval == ScheduleInterval.None && (_scheduledItemId == 0 || s.Id != _scheduledItemId)));

            Scheduleditems.Insert(0, new ScheduledItem { Name = "Select", Id = 0 });
            if (_parentId > 0)
            {
                var dbItem = await migrationHistoryManager.GetScheduledItemAsync(_parentId);
                ScheduleParent = Scheduleditems.FirstOrDefault(s => s.Id == _parentId) ?? dbItem;
                CanShowErrorMsg = false;
            }
            else ScheduleParent = Scheduleditems.First();
        }

        /// <summary>
        /// Every Teams module counts as non-SP here, TeamsChat included. Each other module counts
        /// as SP.
        /// </summary>
        private bool IsSPModule(MigrationModule migrationModule)
        {
            switch (migrationModule)
            {
                case MigrationModule.TeamsConversations:
                case MigrationModule.TeamsFiles:
                case MigrationModule.TeamsTab:
                case MigrationModule.TeamsPost:
                case MigrationModule.TeamsPlanner:
                case MigrationModule.TeamsChat:
                    return false;
                default:
                    return true;
            }
        }
        /// <summary>
        /// Moves every time a few minutes into the future. StartFrom and ScheduledDate get now plus
        /// 3 minutes. EndsOn gets now plus 5 minutes, set after StartFrom so it is not clamped.
        /// Each DateTime.Now call reads the clock on its own, so the values can differ by a tiny
        /// amount.
        /// </summary>
        public void AddBufferTime()
        {
            ScheduledDate = StartFrom = DateTime.Now.AddMinutes(3);
            EndsOn = System.DateTime.Now.AddMinutes(5);
            Hourly.Time = DateTime.Now.AddMinutes(3).TimeOfDay;
            Daily.Time = DateTime.Now.AddMinutes(4).TimeOfDay;
            Monthly.Time = DateTime.Now.AddMinutes(4).TimeOfDay;
            Monthly.SchduleDate = DateTime.Now.AddMinutes(4);
            Weekly.Time = DateTime.Now.AddMinutes(4).TimeOfDay;
        }
        private bool isOverDue;

        public bool IsOverDue
        {
            get { return isOverDue; }
            set
            {
                isOverDue = value;
                NotifyOfPropertyChange(() => IsOverDue);
            }
        }

        /// <summary>
        /// Set to false when a saved parent is preselected. Setting it raises no change
        /// notification.
        /// </summary>
        public bool CanShowErrorMsg { get; set; }

        private bool isTeamsModule;

        public bool IsTeamsModule
        {
            get { return isTeamsModule; }
            set { isTeamsModule = value;
                NotifyOfPropertyChange(() => IsTeamsModule);
            }
        }
        private ScheduleMasterItem scheduleMasterParent;
        /// <summary>
        /// Follows the same date-turn-off rule as ScheduleParent. For Teams modules ScheduleConfig
        /// prefers this parent over ScheduleParent.
        /// </summary>
        public ScheduleMasterItem ScheduleMasterParent
        {
            get { return scheduleMasterParent; }
            set
            {
                scheduleMasterParent = value;
                IsDateEnablded = value == null || !(value.Id > 0);
                NotifyOfPropertyChange(() => ScheduleMasterParent);
            }
        }
        private BindableCollection<ScheduleMasterItem> masterJobs;
        public BindableCollection<ScheduleMasterItem> MasterJobs
        {
            get { return masterJobs; }
            set
            {
                masterJobs = value;
                NotifyOfPropertyChange(() => MasterJobs);
            }
        }
        private bool isEnableScheduleAfterOption;
        public bool IsEnableScheduleAfterOption
        {
            get { return isEnableScheduleAfterOption; }
            set
            {
                isEnableScheduleAfterOption = value;
                NotifyOfPropertyChange(() => IsEnableScheduleAfterOption);
            }
        }

        /// <summary>
        /// When jobId is above 0, jobs come from FetchOtherOneTimeScheduledMasterJobs for that id.
        /// Otherwise they come from FetchOneTimeScheduledMasterJobs.
        /// </summary>
        public async Task FetchMasterJobsAsync(MigrationModule migrationModule, int jobId = 0)
        {
            var migrationHistoryManager = IoC.Get<IMigrationHistoryManager>();
            List<ScheduleMasterItem> jobs;
            if (jobId > 0)
                jobs = await migrationHistoryManager.FetchOtherOneTimeScheduledMasterJobs(migrationModule, jobId);
            else
                jobs = await migrationHistoryManager.FetchOneTimeScheduledMasterJobs(migrationModule);
            // Highest Id first. The "Select" entry is then put ahead of them all.
            MasterJobs = new BindableCollection<ScheduleMasterItem>(jobs.OrderByDescending(s => s.Id));
            MasterJobs.Insert(0, new ScheduleMasterItem { Name = "Select", Id = 0 });
            if (_parentId > 0)
            {
                // Falls back to the "Select" entry when the saved parent is not listed. That entry
                // was just inserted, so FirstOrDefault does not return null here.
                ScheduleMasterParent = MasterJobs.FirstOrDefault(s => s.Id == _parentId) ?? MasterJobs.FirstOrDefault();
                CanShowErrorMsg = false;
            }
            else ScheduleMasterParent = MasterJobs.First();
        }
        /// <summary>
        /// Gives a list that holds only "Select" and selects it, which turns date entry back on.
        /// </summary>
        public void InitializeDefaultMasterJobs()
        {
            MasterJobs = new BindableCollection<ScheduleMasterItem>() { new ScheduleMasterItem { Name = "Select", Id = 0 } };
            ScheduleMasterParent = MasterJobs.First();
        }
        /// <summary>
        /// A one-time schedule is checked by ScheduledDate. A recurring one is checked by EndsOn.
        /// Example: with None chosen, ScheduledDate 10:00 and the time now 10:05, it sets IsOverDue
        /// and returns false. If a parent is chosen, it returns true instead.
        /// </summary>
        public bool IsValidDate()
        {
            switch (SelectedInterval)
            {
                case ScheduleInterval.None:
                    IsOverDue = ScheduledDate.CompareTo(DateTime.Now) < 0;
                    break;
                default:
                    IsOverDue = EndsOn.CompareTo(DateTime.Now) < 0;
                    break;
            }
            // Dates are off whenever a parent is chosen. The overdue flag worked out above is then
            // cleared again, so it can raise two notifications.
            if (!IsDateEnablded)
            {
                IsOverDue = false;
                return true;
            }
            return !IsOverDue;
        }
        private Visibility scheduleAfterVisibility;
        public Visibility ScheduleAfterVisibility
        {
            get { return scheduleAfterVisibility; }
            set
            {
                scheduleAfterVisibility = value;
                NotifyOfPropertyChange(() => ScheduleAfterVisibility);
            }
        }
    }
}
