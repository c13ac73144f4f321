/*
 * Holds the filter state shared by governance analytics screens: the site or list resource
 * selection, the date preset and the custom date range. Each instance cancels the incoming
 * config's token and clones that config into its own nested Autofac scope. It then resolves a
 * factory from that scope and gives the result a fresh cancellation token. Filter changes end in
 * the virtual RefreshScreen, which subclasses override to reload. The IsInit flag stays true for
 * the whole constructor, so the date setters do not trigger a refresh while defaults are assigned.
 */
using Autofac;
using AutoMapper;
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using static Cyrenex.SPMigrator.Helper.ConfigPackage.GovernanceConfigPackage;
using Cyrenex.SPMigrator.WPF.App.Governance.Controls.GridControls;
using Cyrenex.SPMigrator.WPF.App.Governance.Models;
using System.Threading;
using System.Windows;
using Cyrenex.SPMigrator.SKModels.Governance;
using System.Windows.Controls;
using Cyrenex.SKGovernance.Services;
using Cyrenex.SPMigrator.WPF.App.Governance.Models.Messages;
using SMO = Cyrenex.SPMigrator.SKModels.SecurityManager;
using Microsoft.CSharp;
using Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl;
using ToastNotifications.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Reports
{
    #region GovernanceAnalyticsBase
    public class GovernanceAnalyticsBase : Screen
    {
        /// <summary>
        /// Replaced in InitializeChildConfig by the factory resolved from this screen's child
        /// scope, not the factory passed to the constructor.
        /// </summary>
        protected IGovernanceBaseFactory GovernanceBaseFactory;
        private bool isBusy;
        private ResourseFilterType selectedResourseFilterType;
        private ObservableCollection<MultiSelectComboBoxItem> resourceNames;
        private ObservableCollection<MultiSelectComboBoxItem> selectedResourceNames;
        private bool isAnyResourceSelected = true;
        private bool isResourceSelectionChanged;
        private List<DateFilter> dateFilters;
        /// <summary>
        /// Last30Days is the default preset, and the constructor assigns it again.
        /// </summary>
        private DateFilter selectedDateFilter = DateFilter.Last30Days;
        private System.Windows.Visibility globalFiltersVisibility = System.Windows.Visibility.Collapsed;
        private System.Windows.Visibility customDatePickerVisibility;
        private DateTime _fromDate,
            _toDate;
        private DateTime fromDate;
        private DateTime toDate;
        private DateTime fromDateStart;
        private GridControlBase gridControlBase;
        private BindableCollection<BreadCrumb> breadCrumbs;
        private List<ResourseFilterType> resourseFilterTypes;
        private System.Windows.Visibility detailedViewVisibility = System.Windows.Visibility.Collapsed;
        private string mainTitle;

        public Guid ViewModelId { get; set; }

        #region Child Class Config Setup
        /// <summary>
        /// CancelViewAllScreenMethods cancels the token source held by this config.
        /// </summary>
        protected GovernanceConfigPackage _viewAllGovernanceConfig;
        protected GovernanceConfigPackage GovernanceConfig { get; set; }

        protected IEventAggregator EventAggregator
        {
            get;
            set;
        }
        #endregion

        #region Public Properties
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }
        public ResourseFilterType SelectedResourseFilterType
        {
            get => selectedResourseFilterType;
            set
            {
                selectedResourseFilterType = value;
                NotifyOfPropertyChange(() => SelectedResourseFilterType);
            }
        }
        public ObservableCollection<MultiSelectComboBoxItem> ResourceNames
        {
            get => resourceNames;
            set
            {
                resourceNames = value;
                NotifyOfPropertyChange(() => ResourceNames);
            }
        }
        public ObservableCollection<MultiSelectComboBoxItem> SelectedResourceNames
        {
            get => selectedResourceNames;
            set
            {
                selectedResourceNames = value;
                NotifyOfPropertyChange(() => SelectedResourceNames);
                // The setter also raises IsAnyResourceSelected so bindings re-read it, but the
                // stored flag itself is not changed here.
                NotifyOfPropertyChange(() => IsAnyResourceSelected);
            }
        }
        public bool IsAnyResourceSelected
        {
            get => isAnyResourceSelected;
            set
            {
                isAnyResourceSelected = value;
                NotifyOfPropertyChange(() => IsAnyResourceSelected);
            }
        }
        /// <summary>
        /// A null collection gives a lifted null comparison, which is false, so this is true only
        /// with two or more selected items.
        /// </summary>
        public bool IsMultipleResourcesSelected
        {
            get { return SelectedResourceNames?.Count > 1; }
        }
        public bool IsResourceSelectionChanged
        {
            get => isResourceSelectionChanged;
            set
            {
                isResourceSelectionChanged = value;
                NotifyOfPropertyChange(() => IsResourceSelectionChanged);
            }
        }
        public List<DateFilter> DateFilters
        {
            get => dateFilters;
            set
            {
                dateFilters = value;
                NotifyOfPropertyChange(() => DateFilters);
            }
        }
        public DateFilter SelectedDateFilter
        {
            get => selectedDateFilter;
            set
            {
                selectedDateFilter = value;
                NotifyOfPropertyChange(() => SelectedDateFilter);
                NotifyOfPropertyChange(() => CustomDatePickerVisibility);
            }
        }
        /// <summary>
        /// The getter depends only on SelectedDateFilter, which is why the SelectedDateFilter
        /// setter also raises this property.
        /// </summary>
        public System.Windows.Visibility CustomDatePickerVisibility
        {
            get
            {
                return SelectedDateFilter == DateFilter.CustomDateRange ?
                    System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            set
            {
                customDatePickerVisibility = value;
                NotifyOfPropertyChange(() => CustomDatePickerVisibility);
            }
        }
        /// <summary>
        /// Keeps FromDate no later than ToDate. For example, with ToDate at 1 March, setting
        /// FromDate to 5 March moves ToDate to 5 March. That ToDate assignment can itself call
        /// RefreshScreen, and this setter then calls RefreshScreen again.
        /// </summary>
        public DateTime FromDate
        {
            get => fromDate;
            set
            {
                fromDate = value;
                _fromDate = fromDate = value;
                if (value > ToDate)
                {
                    ToDate = value;
                }
                // RefreshScreen is skipped while the constructor runs (IsInit) and while a load is
                // marked busy.
                if (!IsInit & !IsBusy)
                {
                    RefreshScreen();
                }
                NotifyOfPropertyChange(() => FromDate);
            }
        }
        public DateTime ToDate
        {
            get => toDate;
            set
            {
                _toDate = toDate = value;
                if (!IsInit & !IsBusy)
                {
                    RefreshScreen();
                }
                NotifyOfPropertyChange(() => ToDate);
            }
        }
        public DateTime FromDateStart
        {
            get => fromDateStart;
            set
            {
                fromDateStart = value;
                NotifyOfPropertyChange(() => FromDateStart);
            }
        }
        public GridControlBase GridControlBase
        {
            get => gridControlBase;
            set
            {
                gridControlBase = value;
                NotifyOfPropertyChange(() => GridControlBase);
            }
        }
        public BindableCollection<BreadCrumb> BreadCrumbs
        {
            get => breadCrumbs;
            set
            {
                breadCrumbs = value;
                NotifyOfPropertyChange(() => BreadCrumbs);
            }
        }
        public List<ResourseFilterType> ResourseFilterTypes
        {
            get => resourseFilterTypes;
            set
            {
                resourseFilterTypes = value;
                NotifyOfPropertyChange(() => ResourseFilterTypes);
            }
        }
        public System.Windows.Visibility GlobalFiltersVisibility
        {
            get => globalFiltersVisibility;
            set
            {
                globalFiltersVisibility = value;
                NotifyOfPropertyChange(() => GlobalFiltersVisibility);
            }
        }
        public System.Windows.Visibility DetailedViewVisibility
        {
            get => detailedViewVisibility;
            set
            {
                detailedViewVisibility = value;
                NotifyOfPropertyChange(() => DetailedViewVisibility);
            }
        }
        #endregion

        #region Protected Properties
        public Connection Connection { get; set; }
        public List<SMO.SMResource> SiteResources { get; set; }
        public List<SMO.SMResource> ListResources { get; set; }

        public string TenandId { get; set; }
        /// <summary>
        /// True only during the constructor, so default date assignments do not reach
        /// RefreshScreen.
        /// </summary>
        public bool IsInit { get; set; }
        public string MainTitle
        {
            get => mainTitle;
            set
            {
                mainTitle = value;
                NotifyOfPropertyChange(() => MainTitle);
            }
        }
        #endregion

        #region Initializers
        /// <summary>
        /// Order matters here. The config and factory must exist before anything else runs. The
        /// resource lists must be assigned before PrepareMultiComboBoxItems reads them, and IsInit
        /// must stay true until all defaults are set.
        /// </summary>
        public GovernanceAnalyticsBase(IGovernanceBaseFactory governanceBaseFactory,
            IEventAggregator eventAggregator,
            Connection connection,
            List<SMO.SMResource> listResources,
            List<SMO.SMResource> siteResources)
        {
            IsInit = true;
            ViewModelId = Guid.NewGuid();
            // Replaces GovernanceBaseFactory and GovernanceConfig with ones scoped to this screen.
            InitializeChildConfig(governanceBaseFactory.GovernanceConfigPackage);

            EventAggregator = eventAggregator;
            // With Caliburn.Micro, subclasses that implement handler interfaces receive published
            // messages once subscribed.
            EventAggregator.Subscribe(this);
            Connection = connection;
            SiteResources = siteResources;
            ListResources = listResources;
            // The dropdown offers every DateFilter value except None and AllTime.
            DateFilters = Enum.GetValues(typeof(DateFilter)).Cast<DateFilter>().Where(s => s != DateFilter.None && s != DateFilter.AllTime).ToList();
            SelectedDateFilter = DateFilter.Last30Days;
            // The assignment runs right to left, so ToDate is set first. Both dates are today, so
            // the FromDate setter does not push ToDate.
            FromDate = ToDate = DateTime.Today;
            FromDateStart = GovernanceConstant.FromDateByRetention;
            // Builds the choices for whatever SelectedResourseFilterType holds at this point,
            // which is its default value. SiteResources or ListResources must be non-null for the
            // LINQ calls.
            PrepareMultiComboBoxItems();
            IsInit = false;
        }
        /// <summary>
        /// Cancels any work still running on the incoming config's token source. It then clones the
        /// config, builds a child scope and resolves a factory from it. Finally it adopts that
        /// factory's config with a new, uncancelled token.
        /// </summary>
        public void InitializeChildConfig(GovernanceConfigPackage governanceConfigPackage)
        {
            governanceConfigPackage?.cts?.Cancel();

            GovernanceConfig = governanceConfigPackage.CloneCommonProperties(governanceConfigPackage);

            // The clone is registered in a nested scope both as its own type and as
            // CyrenexBaseConfig, so the factory resolved from that scope receives this screen's
            // config.
            GovernanceConfig.Scope = governanceConfigPackage.Scope.BeginLifetimeScope(bulider =>
            {
                bulider.RegisterInstance(GovernanceConfig);
                bulider.RegisterInstance(GovernanceConfig)
                .As<CyrenexBaseConfig>();
            });
            GovernanceBaseFactory = GovernanceConfig.Scope.Resolve<IGovernanceBaseFactory>();

            // Reads the config back from the factory so GovernanceConfig is the exact instance the
            // factory uses.
            GovernanceConfig = GovernanceBaseFactory.GovernanceConfigPackage;

            // A new source is created so this screen's token is independent of the source
            // cancelled at the start of this method.
            GovernanceConfig.cts = new System.Threading.CancellationTokenSource();
            GovernanceConfig.CancellationToken = GovernanceConfig.cts.Token;
        }
        /// <summary>
        /// Does the same scope setup as InitializeChildConfig, but leaves this screen's fields and
        /// the incoming token untouched. It returns a separate factory with its own config and
        /// token.
        /// </summary>
        public IGovernanceBaseFactory InitializeAndGetFactory(GovernanceConfigPackage governanceConfigPackage)
        {
            GovernanceConfigPackage childGovernanceConfig = governanceConfigPackage.CloneCommonProperties(governanceConfigPackage);

            childGovernanceConfig.Scope = governanceConfigPackage.Scope.BeginLifetimeScope(bulider =>
            {
                bulider.RegisterInstance(childGovernanceConfig);
                bulider.RegisterInstance(childGovernanceConfig)
                .As<CyrenexBaseConfig>();
            });
            IGovernanceBaseFactory childFactory = childGovernanceConfig.Scope.Resolve<IGovernanceBaseFactory>();

            childGovernanceConfig = childFactory.GovernanceConfigPackage;

            childGovernanceConfig.cts = new System.Threading.CancellationTokenSource();
            childGovernanceConfig.CancellationToken = childGovernanceConfig.cts.Token;

            return childFactory;
        }
        /// <summary>
        /// Gives GovernanceConfig a fresh, uncancelled token, typically after an earlier load was
        /// cancelled.
        /// </summary>
        protected void InitializeToken()
        {
            GovernanceConfig.cts = new CancellationTokenSource();
            GovernanceConfig.CancellationToken = GovernanceConfig.cts.Token;
        }
        protected void CancelViewAllScreenMethods()
        {
            if (_viewAllGovernanceConfig != null && _viewAllGovernanceConfig?.cts != null)
            {
                _viewAllGovernanceConfig.cts.Cancel();
            }
        }

        /// <summary>
        /// In the Sites branch, entries with an empty SiteUrl are dropped, duplicate URLs become
        /// one item, and the item Id is the URL. Otherwise, untitled entries are dropped and each
        /// remaining entry is cast to SMList, which throws if any element is not an SMList. The Id
        /// is then the concatenation of SiteId, WebId and ListId.
        /// </summary>
        public void PrepareMultiComboBoxItems()
        {
            if (SelectedResourseFilterType == ResourseFilterType.Sites)
            {
                ResourceNames = new ObservableCollection<MultiSelectComboBoxItem>(SiteResources.Where(s => !string.IsNullOrEmpty(s.SiteUrl)).DistinctBy(s => s.SiteUrl).Select(s => new MultiSelectComboBoxItem
                {
                    DataItem = s.SiteUrl,
                    Id = s.SiteUrl.ToString(),
                    ImagePath = "/Cyrenex.SPMigrator.WPF.App;component/Images/Web24.png"
                }));
            }
            else
            {
                ResourceNames = new ObservableCollection<MultiSelectComboBoxItem>(ListResources.Where(s => !string.IsNullOrEmpty(s.Title)).Cast<SMO.SMList>().Select(s => new MultiSelectComboBoxItem
                {
                    DataItem = s.Title,
                    Id = $"{s?.SiteId}{s?.WebId}{s?.ListId}",
                    ImagePath = "/Cyrenex.SPMigrator.WPF.App;component/Images/list.png"
                }));
            }
            // Every item starts selected. The selection is a separate collection, so removing a
            // selection does not remove a choice from ResourceNames.
            SelectedResourceNames = new ObservableCollection<MultiSelectComboBoxItem>(ResourceNames);
        }
        /// <summary>
        /// Maps the selected Ids back to resources, comparing with SiteUrl for sites or with the
        /// ValidateListId key for lists. Sites that share a selected URL are all returned. Any
        /// exception yields an empty list.
        /// </summary>
        public List<SMO.SMResource> GetSMResources()
        {
            try
            {
                return SelectedResourseFilterType == ResourseFilterType.Sites ?
                    SiteResources
                    .Where(s => SelectedResourceNames.Any(res => res.Id.EqualInvariant(s.SiteUrl))).ToList() :
                    ListResources
                    .Where(s => SelectedResourceNames.Any(res => res.Id.EqualInvariant(ValidateListId(s)))).ToList();
            }
            catch (Exception) { return new List<SMO.SMResource>(); };
        }
        /// <summary>
        /// Builds the same key as the Id used for list items. The "as" cast makes a non-SMList
        /// resource produce an empty string, because null parts interpolate as empty.
        /// </summary>
        string ValidateListId(SMO.SMResource sMResource)
        {
            var _sMResource = (sMResource as SMO.SMList);
            return $"{_sMResource?.SiteId}{_sMResource?.WebId}{_sMResource?.ListId}";
        }
        #endregion

        #region Common Methods
        /// <summary>
        /// Explicit From and To dates are set only for CustomDateRange. For presets they keep their
        /// defaults, and the DateFilter value alone carries the range.
        /// </summary>
        public AuditFilter FillAndGetAuditFilter()
        {
            AuditFilter auditFilter = new AuditFilter();
            if (SelectedDateFilter == DateFilter.CustomDateRange)
            {
                auditFilter.FromDateTime = FromDate;
                auditFilter.ToDateTime = ToDate;
            }
            auditFilter.DateFilter = SelectedDateFilter;
            return auditFilter;
        }
        /// <summary>
        /// Copies the preset and dates from the message onto the grid while IsLoadedManually is
        /// true, then sets that flag back to false. GridControlBase must be non-null.
        /// </summary>
        public void FillDateFilters(ViewAllMessage message)
        {
            GridControlBase.IsLoadedManually = true;

            GridControlBase.SelectedDateFilter = message.SelectedDateFilter;
            GridControlBase.FromDate = message.FromDate;
            GridControlBase.ToDate = message.ToDate;

            GridControlBase.IsLoadedManually = false;
        }
        /// <summary>
        /// Clears IsLastRecord on the current last crumb before appending. The new item's own
        /// IsLastRecord is not set here.
        /// </summary>
        public void AddBreadCrumbItem(BreadCrumb newItem)
        {
            if (BreadCrumbs.Count > 0)
                BreadCrumbs.LastOrDefault().IsLastRecord = false;
            BreadCrumbs.Add(newItem);
        }
        /// <summary>
        /// Rebuilds the choices for the current filter type, which resets the selection to every
        /// item. IsResourceSelectionChanged stays true afterwards. IsBusy is cleared in the finally
        /// block even when the rebuild throws, in which case the exception is logged with an empty
        /// message.
        /// </summary>
        public virtual void FilterResources()
        {
            try
            {
                IsBusy= IsResourceSelectionChanged = true;
                PrepareMultiComboBoxItems();
            }
            catch (Exception ex)
            {
                GovernanceConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Presets reload immediately. A custom range waits for the FromDate and ToDate setters to
        /// trigger the refresh.
        /// </summary>
        public void DateFilterChanged()
        {
            if (SelectedDateFilter != DateFilter.CustomDateRange)
                RefreshScreen();
        }
        #endregion
        /// <summary>
        /// Empty here; subclasses override it to reload their data for the current filters.
        /// </summary>
        public virtual void RefreshScreen()
        {
        }
    }
    #endregion
}
