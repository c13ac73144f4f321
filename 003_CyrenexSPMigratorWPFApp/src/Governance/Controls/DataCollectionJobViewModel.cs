/*
 * Builds the create-job form from two lists of site collections, lets the user choose sites and a
 * schedule, and stores one scheduled job per chosen site. The caller sets Connection,
 * ResourcesHasNoJobs and ResourceHasJobs, then calls Initialize, which merges them into one master
 * list that the form shows either whole or filtered. SaveConfigurations reads the choice from that
 * master list, builds a job for each site with a shared interval configuration and user name, and
 * saves each job through SaveJobAsync. A failed site does not stop the others; its URL and error
 * message go back to the opener in the close message.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.AuditManager;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SKGovernance.Services.Models;
using Cyrenex.SKGovernance.Services.TableStorage;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Controls
{
    /// <summary>
    /// The job form of the create-job dialog and wizard: the connection's site collections (those
    /// that already have a job shown disabled), the schedule, and Save, which stores one scheduled
    /// data-collection job per chosen site collection on this machine and hands the sites it could
    /// not schedule back to the screen that opened it (CloseDialogMessage to parentId).
    /// </summary>
    public class DataCollectionJobViewModel : BaseScreen
    {
        private readonly IGovernanceBaseFactory _governanceBaseFactory;
        private readonly IMetroDialogManager _dialogManager;
        private readonly Guid _parentId;
        /// <summary>
        /// The master list that Save reads the choice from; SiteResources only holds the rows
        /// currently shown, filtered from this list.
        /// </summary>
        private List<SiteResource> _allResources = new List<SiteResource>();
        private BindableCollection<SiteResource> _siteResources = new BindableCollection<SiteResource>();
        private ScheduleConfiguration _scheduleConfiguration = new ScheduleConfiguration();
        /// <summary>
        /// Starts at 2; it feeds both the stored interval configuration and the schedule summary
        /// text.
        /// </summary>
        private int _customNumber = 2;
        private bool _newCredentialsBtn;
        private string _password;
        private string _errorMessage;

        public DataCollectionJobViewModel(IGovernanceBaseFactory governanceBaseFactory, IEventAggregator eventAggregator,
            IMetroDialogManager dialogManager, Guid parentId) : base(eventAggregator)
        {
            _governanceBaseFactory = governanceBaseFactory;
            _dialogManager = dialogManager;
            _parentId = parentId;
        }

        public Connection Connection { get; set; }

        public List<Resource> ResourcesHasNoJobs { get; set; } = new List<Resource>();

        public List<Resource> ResourceHasJobs { get; set; } = new List<Resource>();

        /// <summary>Opened from the governance settings' create-job wizard rather than the home's popup.</summary>
        public bool IsFromSettings { get; set; }

        /// <summary>How many jobs the last Save stored.</summary>
        public int SuccessJobsCount { get; private set; }

        public BindableCollection<SiteResource> SiteResources
        {
            get => _siteResources;
            set { _siteResources = value; NotifyOfPropertyChange(() => SiteResources); }
        }

        public ScheduleConfiguration ScheduleConfiguration
        {
            get => _scheduleConfiguration;
            set { _scheduleConfiguration = value; NotifyOfPropertyChange(() => ScheduleConfiguration); }
        }

        /// <summary>The intervals the schedule offers (the combo box named CBInterval).</summary>
        public List<GovernanceScheduleInterval> CBInterval { get; } = new List<GovernanceScheduleInterval>
        {
            GovernanceScheduleInterval.hourly_run, GovernanceScheduleInterval.daily_run,
            GovernanceScheduleInterval.weekly_run, GovernanceScheduleInterval.monthly_run
        };

        /// <summary>
        /// Lives on ScheduleConfiguration, so changing it also raises ScheduleSummary, whose text
        /// depends on the interval.
        /// </summary>
        public GovernanceScheduleInterval SelectedCBInterval
        {
            get => ScheduleConfiguration.SelectedInterval;
            set
            {
                ScheduleConfiguration.SelectedInterval = value;
                NotifyOfPropertyChange(() => SelectedCBInterval);
                NotifyOfPropertyChange(() => ScheduleSummary);
            }
        }

        /// <summary>Every how many hours (or days) an hourly schedule runs.</summary>
        public int CustomNumber
        {
            get => _customNumber;
            set { _customNumber = value; NotifyOfPropertyChange(() => CustomNumber); NotifyOfPropertyChange(() => ScheduleSummary); }
        }

        /// <summary>
        /// Recomputed on every read; the interval and CustomNumber setters raise its change so the
        /// view refreshes it.
        /// </summary>
        public string ScheduleSummary => ScheduleConfiguration.GetDateCalculatedName(CustomNumber);

        /// <summary>Run the jobs with other credentials than the connection's (the password below).</summary>
        public bool NewCredentialsBtn
        {
            get => _newCredentialsBtn;
            set { _newCredentialsBtn = value; NotifyOfPropertyChange(() => NewCredentialsBtn); }
        }

        public string Password
        {
            get => _password;
            set { _password = value; NotifyOfPropertyChange(() => Password); }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set { _errorMessage = value; NotifyOfPropertyChange(() => ErrorMessage); }
        }

        /// <summary>Lists the site collections: those without a job chosen, those with one disabled.</summary>
        public Task Initialize()
        {
            // Null input lists count as empty. Sites without a job come first and start chosen;
            // sites that already have one come after them with CanEnable false.
            _allResources = (ResourcesHasNoJobs ?? new List<Resource>())
                .Select(r => new SiteResource { Resource = r, IsSelected = true })
                .Concat((ResourceHasJobs ?? new List<Resource>()).Select(r => new SiteResource { Resource = r, CanEnable = false }))
                .ToList();
            ShowAllItems();
            return Task.CompletedTask;
        }

        public void ShowSelectedItems()
        {
            // Filters on IsSelected alone, so a disabled row shows here only if it is marked
            // selected.
            SiteResources = new BindableCollection<SiteResource>(_allResources.Where(r => r.IsSelected));
        }

        public void ShowAllItems()
        {
            SiteResources = new BindableCollection<SiteResource>(_allResources);
        }

        /// <summary>
        /// Stores a scheduled job for each chosen site collection (in the table storage when
        /// SKConstant.IsLogAnalytics is set, else in the local store), then closes the form with the
        /// sites it could not schedule.
        /// </summary>
        public async void SaveConfigurations()
        {
            // A site must be both selected and enabled, so a site that already has a job is never
            // scheduled again. With nothing chosen, the form stays open with an error and sends no
            // close message.
            var chosen = _allResources.Where(r => r.IsSelected && r.CanEnable).Select(r => r.Resource).ToList();
            if (chosen.Count == 0)
            {
                ErrorMessage = "Choose at least one site collection.";
                return;
            }
            // Pairs of site URL and error message; these become the Data of the close message sent
            // at the end.
            var unauthorizedSiteUrls = new List<KeyValuePair<string, string>>();
            try
            {
                IsBusy = true;
                ErrorMessage = null;
                // Reset so the count covers only this Save.
                SuccessJobsCount = 0;
                // Computed once and shared by every job made below.
                var intervalConfiguration = ScheduleConfiguration.GetIntervalConfiguration(CustomNumber);
                // The form keeps local times; the stored schedule is read back after the conversion.
                ScheduleConfiguration.FillIntervalConfiguration();
                // Falls back from the credentials' user name to the first Microsoft connection's
                // DisplayableId, then to an empty string; the value is encrypted before it is
                // stored.
                var userName = Connection?.Credentials?.UserName
                               ?? (Connection?.MicrosoftConnections?.Count > 0 ? Connection.MicrosoftConnections[0].DisplayableId : string.Empty);
                // Each job stores this id, which ties it to this machine.
                var machineId = DeviceHelper.GetMachineId();
                foreach (var resource in chosen)
                {
                    try
                    {
                        // Each job gets a fresh id. The site URL falls back to SiteUrl when Url is
                        // empty. StartsFrom and EndsOn are converted to UTC, and ScheduledDate is
                        // the current UTC time.
                        var job = new ScheduleJobView
                        {
                            Id = Guid.NewGuid(),
                            SiteColId = resource.ID,
                            SiteColUrl = string.IsNullOrEmpty(resource.Url) ? resource.SiteUrl : resource.Url,
                            IsCentralAdmin = Connection?.IsCentralAdmin ?? false,
                            Status = ScheduledJobStatus.Scheduled,
                            ScheduleInterval = ScheduleConfiguration.SelectedInterval,
                            IntervalConfiguration = intervalConfiguration,
                            ScheduledDate = DateTime.UtcNow,
                            StartsFrom = ScheduleConfiguration.StartFrom.ToUniversalTime(),
                            EndsOn = ScheduleConfiguration.EndsOn.ToUniversalTime(),
                            MachineId = machineId,
                            UserName = EncryptionHelper.Encrypt(userName)
                        };
                        await SaveJobAsync(job);
                        // Counted only after the save completes without throwing.
                        SuccessJobsCount++;
                    }
                    catch (Exception ex)
                    {
                        // The failure is keyed by resource.Url and logged, and the loop goes on.
                        // For example, with three sites chosen and one failing, SuccessJobsCount
                        // ends at 2 and Data holds one pair.
                        unauthorizedSiteUrls.Add(new KeyValuePair<string, string>(resource.Url, ex.Message));
                        _governanceBaseFactory.GovernanceConfigPackage?.Logger?.LogException(ex);
                    }
                }
            }
            finally
            {
                // The busy flag is cleared before the close message goes out.
                IsBusy = false;
            }
            // Sent whether or not some jobs failed; the list is empty when every site was saved.
            EventAggregator.PublishOnUIThread(new CloseDialogMessage(_parentId, typeof(DataCollectionJobViewModel)) { Data = unauthorizedSiteUrls });
        }

        /// <summary>
        /// Chooses the store once per job: table storage when SKConstant.IsLogAnalytics is set,
        /// otherwise the local store.
        /// </summary>
        private async Task SaveJobAsync(ScheduleJobView job)
        {
            if (SKConstant.IsLogAnalytics)
            {
                // The config package is assigned before the save call, and the instance is
                // disposed once the save finishes.
                using (var cloudStorage = _governanceBaseFactory.GetInstance<ITableStorageContract>())
                {
                    cloudStorage.CyrenexBaseConfig = _governanceBaseFactory.GovernanceConfigPackage;
                    await cloudStorage.SaveDataCollection(ModelViewHelper.GetDataCollectionFromScheduleJobView(job));
                }
                return;
            }
            using (var store = _governanceBaseFactory.GetInstance<ISqliteManager>())
            {
                store.CyrenexBaseConfig = _governanceBaseFactory.GovernanceConfigPackage;
                // The view is converted to a data-collection job before it is saved; the local
                // store instance is also disposed after the call.
                await store.SaveOrUpdateDataCollectionJobAsync(job.GetDataCollectionJob(), false);
            }
        }
    }
}
