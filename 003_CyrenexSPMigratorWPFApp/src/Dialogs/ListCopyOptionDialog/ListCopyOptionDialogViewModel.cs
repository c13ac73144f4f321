using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Copy options of the site objects screen for webs, lists/libraries, site columns, content types
    /// and workflows. The screen fills ListCopyOption (title, URL name, destination) and the header
    /// visibilities before showing it; Copy checks the names a single web or list needs and answers Ok
    /// with a ListCopyOptionsResultMessage naming the screen's job for what the dialog was opened for
    /// (webs: SubWebLists, lists and folders: Libraries, columns: SiteOrListColumn, content types:
    /// SiteOrListContentType, the workflow tab: WorkFlow).
    /// </summary>
    public class ListCopyOptionDialogViewModel : DialogBase
    {
        private readonly ListCopyOptionsFor _listCopyOptionsFor;
        private readonly ActionType _actionType;
        private readonly ISPDataProvider _sourceContentFactory;

        private ListCopyOption listCopyOption;
        private SilentModeActionBehaviour silentModeActionBehaviour;
        private bool isMultipleList;
        private bool isMultipleWeb;
        private bool isListCopy;
        private bool isWeb;
        private bool isSiteContent;
        private bool isTurboEnabled;
        private bool isScheduledMigration;
        private bool showAdvanceOptions;
        private Visibility webHeaderVisibility = Visibility.Collapsed;
        private Visibility listHeaderVisibility = Visibility.Collapsed;
        private Visibility isSiteContentTab = Visibility.Collapsed;
        private Visibility titleErrorVisibility = Visibility.Collapsed;
        private Visibility urlNameErrorVisibility = Visibility.Collapsed;
        private Visibility turboModeMsgVisibility = Visibility.Collapsed;
        private string buttonText = "COPY";

        public ListCopyOptionDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, ISPDataProvider sourceContentFactory,
            ListCopyOptionsFor listCopyOptionsFor, Guid parentViewModelId, MigrationConfigPackage migrationConfig, ActionType actionType)
            : base(eventAggregator, migrationBaseFactory)
        {
            _sourceContentFactory = sourceContentFactory;
            _listCopyOptionsFor = listCopyOptionsFor;
            _actionType = actionType;
            ParentViewModelId = parentViewModelId;
            MigrationConfig = migrationConfig ?? MigrationConfig;
            PopupTitle = "Copy options";
            SilentModeActionBehaviour = new SilentModeActionBehaviour();
            ScheduleJobConfiguration = new ScheduleConfigurationViewModel();
            ParentWebUrls = new List<string>();
            // The same defaults as the site copy options: content, permissions, views, forms and
            // subsites on, workflows off, no version limit, dependencies in the same web.
            ListCopyOption = new ListCopyOption
            {
                Title = string.Empty,
                IsListContent = true,
                IsCustomPermissions = true,
                CanCopyViews = true,
                CanCopyForms = true,
                CanCopyColumnsAndContentTypes = true,
                CanMigrateListAndLibraries = true,
                IsActivateFeature = true,
                CanPreserveItemUniquePermissions = true,
                IsSiteNavigationAndQuickLaunch = true,
                IsSubsites = true,
                IsWebParts = true,
                CanIncludeMissingFolders = true,
                DependencyCopyLocation = DependencyCopyLocation.SameWeb,
                WebDependencyLocation = DependencyWebCopyLocation.Subsite,
                CustomLocationUrl = string.Empty,
                FilterRangeStartDate = DateTime.Now,
                FilterRangeEndDate = DateTime.Now,
                UrlNameErrorVisibility = Visibility.Collapsed
            };
        }

        public ListCopyOption ListCopyOption { get => listCopyOption; set { listCopyOption = value; NotifyOfPropertyChange(() => ListCopyOption); } }
        public SilentModeActionBehaviour SilentModeActionBehaviour { get => silentModeActionBehaviour; set { silentModeActionBehaviour = value; NotifyOfPropertyChange(() => SilentModeActionBehaviour); } }
        public ScheduleConfigurationViewModel ScheduleJobConfiguration { get; set; }

        /// <summary>Resources (lists, libraries, folders) the copy takes, when opened for resources.</summary>
        public List<Resource> SourceObjects { get; set; }
        public List<SKContentTypeBase> SelectedContentTypes { get; set; }
        public List<SKField> SelectedSiteColumns { get; set; }
        public List<SKWorkFlow> SelectedWorkFlows { get; set; }
        /// <summary>The destination's parent webs, offered when dependencies go to a parent site (first one used).</summary>
        public List<string> ParentWebUrls { get; set; }

        public bool IsMultipleList { get => isMultipleList; set { isMultipleList = value; NotifyOfPropertyChange(() => IsMultipleList); } }
        public bool IsMultipleWeb { get => isMultipleWeb; set { isMultipleWeb = value; NotifyOfPropertyChange(() => IsMultipleWeb); } }
        public bool IsListCopy { get => isListCopy; set { isListCopy = value; NotifyOfPropertyChange(() => IsListCopy); } }
        public bool IsWeb { get => isWeb; set { isWeb = value; NotifyOfPropertyChange(() => IsWeb); } }
        public bool IsSiteContent { get => isSiteContent; set { isSiteContent = value; NotifyOfPropertyChange(() => IsSiteContent); } }
        public Visibility IsSiteContentTab { get => isSiteContentTab; set { isSiteContentTab = value; NotifyOfPropertyChange(() => IsSiteContentTab); } }
        public Visibility WebHeaderVisibillity { get => webHeaderVisibility; set { webHeaderVisibility = value; NotifyOfPropertyChange(() => WebHeaderVisibillity); } }
        public Visibility ListHeaderVisibility { get => listHeaderVisibility; set { listHeaderVisibility = value; NotifyOfPropertyChange(() => ListHeaderVisibility); } }
        public Visibility TitleErrorVisibility { get => titleErrorVisibility; set { titleErrorVisibility = value; NotifyOfPropertyChange(() => TitleErrorVisibility); } }
        public Visibility UrlNameErrorVisibility { get => urlNameErrorVisibility; set { urlNameErrorVisibility = value; NotifyOfPropertyChange(() => UrlNameErrorVisibility); } }
        /// <summary>Item filters (date range, CAML) are offered only when the selection holds a list or library.</summary>
        public bool ShowAdvanceOptions { get => showAdvanceOptions; set { showAdvanceOptions = value; NotifyOfPropertyChange(() => ShowAdvanceOptions); } }
        public bool ShowTurboButton { get; set; }
        public Visibility TurboModeMsgVisibility { get => turboModeMsgVisibility; set { turboModeMsgVisibility = value; NotifyOfPropertyChange(() => TurboModeMsgVisibility); } }

        public bool IsTurboEnabled
        {
            get => isTurboEnabled;
            set
            {
                isTurboEnabled = value;
                // A trial licence keeps turbo off and says why (as the site copy options do).
                if (value && MigratorClientContext.Current?.LicenseInfo?.IsTrial == true)
                {
                    isTurboEnabled = false;
                    TurboModeMsgVisibility = Visibility.Visible;
                }
                NotifyOfPropertyChange(() => IsTurboEnabled);
            }
        }

        /// <summary>Only webs and lists/libraries can be scheduled (the screen runs the others at once).</summary>
        public bool CanSchedule => _listCopyOptionsFor == ListCopyOptionsFor.SingleList || _listCopyOptionsFor == ListCopyOptionsFor.Resources;

        public bool IsScheduledMigration
        {
            get => isScheduledMigration;
            set
            {
                isScheduledMigration = value && CanSchedule;
                ButtonText = isScheduledMigration ? "SCHEDULE" : "COPY";
                NotifyOfPropertyChange(() => IsScheduledMigration);
                if (isScheduledMigration)
                    System.Threading.Tasks.Task.Run(() => ScheduleJobConfiguration.GetScheduledItemsAsync());
            }
        }

        public string ButtonText { get => buttonText; set { buttonText = value; NotifyOfPropertyChange(() => ButtonText); } }

        /// <summary>Called once SourceObjects is set: item filters are offered for list and library selections.</summary>
        public void AdvanceOptions()
        {
            ShowAdvanceOptions = SourceObjects?.Any(r => r.NodeType == SharePointSiteObject.List || r.NodeType == SharePointSiteObject.Library) == true;
        }

        /// <summary>The screen's job for what the dialog was opened for.</summary>
        public static ListCopyOptionsFor ResultFor(ListCopyOptionsFor openedFor)
        {
            switch (openedFor)
            {
                case ListCopyOptionsFor.SingleList:
                case ListCopyOptionsFor.Web:
                case ListCopyOptionsFor.SubWebLists:
                    return ListCopyOptionsFor.SubWebLists;
                case ListCopyOptionsFor.SiteColumn:
                case ListCopyOptionsFor.Column:
                    return ListCopyOptionsFor.SiteOrListColumn;
                case ListCopyOptionsFor.ContentType:
                    return ListCopyOptionsFor.SiteOrListContentType;
                case ListCopyOptionsFor.Site:
                case ListCopyOptionsFor.Workflow:
                    return ListCopyOptionsFor.WorkFlow;
                case ListCopyOptionsFor.Resources:
                case ListCopyOptionsFor.Resource:
                case ListCopyOptionsFor.ResourceFromList:
                case ListCopyOptionsFor.List:
                    return ListCopyOptionsFor.Libraries;
                default:
                    return openedFor;
            }
        }

        /// <summary>
        /// A single web needs a title and a URL name, a single list (list header shown) a title; with
        /// several webs or lists the source names are kept. A custom or parent-site dependency location
        /// takes its URL here.
        /// </summary>
        public void Copy()
        {
            try
            {
                var single = !IsMultipleList && !IsMultipleWeb;
                var titleMissing = single && (IsWeb || ListHeaderVisibility == Visibility.Visible) && string.IsNullOrWhiteSpace(ListCopyOption.Title);
                var urlNameMissing = single && IsWeb && ListCopyOption.SourceWebUrlName != null && string.IsNullOrWhiteSpace(ListCopyOption.SourceWebUrlName);
                TitleErrorVisibility = titleMissing ? Visibility.Visible : Visibility.Collapsed;
                UrlNameErrorVisibility = urlNameMissing ? Visibility.Visible : Visibility.Collapsed;
                ListCopyOption.UrlNameErrorVisibility = UrlNameErrorVisibility;
                if (titleMissing || urlNameMissing)
                    return;
                if (IsScheduledMigration && string.IsNullOrWhiteSpace(ScheduleJobConfiguration.ScheduleName))
                {
                    TitleErrorVisibility = Visibility.Visible;
                    return;
                }
                // A time already passed shows the schedule box's overdue message instead.
                if (IsScheduledMigration && !ScheduleJobConfiguration.IsValidDate())
                    return;

                ListCopyOption.SourceWebUrlName = ListCopyOption.SourceWebUrlName?.Trim();
                if (ListCopyOption.DependencyCopyLocation == DependencyCopyLocation.ParentSite && ParentWebUrls?.Count > 0)
                    ListCopyOption.CustomLocationUrl = ParentWebUrls[0];
                ListCopyOption.IsCopyAsSubsite = ListCopyOption.WebDependencyLocation == DependencyWebCopyLocation.Subsite;
                ListCopyOption.IsTurboEnabled = IsTurboEnabled;
                // The services decide on an existing web, list, column, content type or workflow by
                // SiteObjectExistsBehaviour: skipping existing items skips it, any other choice merges into it.
                SilentModeActionBehaviour.SiteObjectExistsBehaviour = SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.SkipItem
                    ? SiteObjectExistsBehaviour.Skip : SiteObjectExistsBehaviour.MergeSourceWithDestination;

                Proceed(new ListCopyOptionsResultMessage
                {
                    ViewModelId = ParentViewModelId,
                    SKMigrationTemplate = new SKMigrationTemplate(SilentModeActionBehaviour, ListCopyOption) { ViewModelId = ParentViewModelId },
                    ListCopyOptionsFor = ResultFor(_listCopyOptionsFor),
                    ActionType = _actionType,
                    IsScheduledMigration = IsScheduledMigration,
                    ScheduleName = ScheduleJobConfiguration.ScheduleName,
                    ScheduledDate = ScheduleJobConfiguration.ScheduledDate,
                    ScheduledParent = ScheduleJobConfiguration.ScheduleParent?.Id ?? 0,
                    ParentName = ScheduleJobConfiguration.ScheduleParent?.Name,
                    ScheduleJobConfiguration = ScheduleJobConfiguration
                });
            }
            catch (Exception exception)
            {
                EventAggregator?.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = ParentViewModelId, Exception = exception, ExceptionMsg = exception.Message });
                MigrationConfig?.Logger.LogException(exception);
            }
        }
    }
}
