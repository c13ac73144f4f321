/*
 * Holds the options a user picks on a migration settings screen and passes them on when the user
 * moves forward. The constructor fills in defaults and reads MigrationConfig.MigrationModule to
 * decide which options appear: Teams and Chat modules get the migrated-message and site options,
 * and content-style modules carry their choices in a ContentMigrationTemplateMessage.
 * FillItemFromContentMigration loads such a template into the properties. NavigateToNextScreen
 * writes the properties back into ListCopyOption, MigrationConfig and a new template, then
 * publishes a NavigationMessage through the event aggregator. The incremental-load members keep
 * NoOfDays, NoOfDaysInput, MigrationStartDate and the validation flag in step, and a failed
 * day-count validation blocks navigation while incremental loading is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    /// <summary>
    /// Each notifying setter here raises its change notification every time it is assigned, except
    /// IsIncrementalLoadEnabled, IncrementalCreatedDateEnum and NoOfDaysInput, which notify only
    /// when the value actually changes; ShowTurboButton, ContentMigrationTemplateMessage and Query
    /// raise no notification at all.
    /// </summary>
    public class GlobalSettingsViewModel : BaseWidgetScreen
    {
        /// <summary>
        /// The turbo choice shown on screen; it reaches ListCopyOption.IsTurboEnabled and
        /// MigrationConfig.IsTurbo only when NavigateToNextScreen runs, so toggling it alone
        /// changes no stored option.
        /// </summary>
        private bool isTurboEnabled;
        /// <summary>
        /// Gets or sets a value indicating whether IsTurboEnabled
        /// </summary>
        public bool IsTurboEnabled
        {
            get { return isTurboEnabled; }
            set
            {
                isTurboEnabled = value;
                NotifyOfPropertyChange(() => IsTurboEnabled);
            }
        }
        private bool canSchedule;
        /// <summary>
        /// Gets or sets a value indicating whether CanSchedule
        /// </summary>
        public bool CanSchedule
        {
            get { return canSchedule; }
            set
            {
                canSchedule = value;
                NotifyOfPropertyChange(() => CanSchedule);
            }
        }

        /// <summary>
        /// Backing state for the migrated-message and non-existing-members options; both Visibility
        /// fields start collapsed, and the constructor makes them visible only for Teams or Chat
        /// modules, with the members option for Chat alone.
        /// </summary>
        private bool canShowMigratedFromMsg = false;

        private bool canAddNonExistingMembers = false;

        private Visibility canAddNonExistingMembersVisibility = Visibility.Collapsed;

        private Visibility canShowMigratedMsgVisibility = Visibility.Collapsed;
        /// <summary>
        /// Choices offered for an item that already exists at the destination; the constructor
        /// fills this list from the enum, minus CreateCopyOfFile.
        /// </summary>
        private List<ItemExistsCopyBehaviour> itemExistsCopyBehaviours;
        /// <summary>
        /// Gets or sets ItemExistsCopyBehaviours
        /// </summary>
        public List<ItemExistsCopyBehaviour> ItemExistsCopyBehaviours
        {
            get { return itemExistsCopyBehaviours; }
            set
            {
                itemExistsCopyBehaviours = value;
                NotifyOfPropertyChange(() => ItemExistsCopyBehaviours);
            }
        }
        /// <summary>
        /// Starts as a fresh instance in the constructor and is replaced wholesale, not merged, by
        /// FillItemFromContentMigration; NavigateToNextScreen places this same reference into the
        /// new template.
        /// </summary>
        private SilentModeActionBehaviour silentModeActionBehaviour;
        /// <summary>
        /// Gets or sets SilentModeActionBehaviour
        /// </summary>
        public SilentModeActionBehaviour SilentModeActionBehaviour
        {
            get { return silentModeActionBehaviour; }
            set
            {
                silentModeActionBehaviour = value;
                NotifyOfPropertyChange(() => SilentModeActionBehaviour);
            }
        }

        private IAzureConnectionManager _azureConnectionManager;
        /// <summary>
        /// The constructor does not set this flag; it routes its hasAzureConnection argument into
        /// ShowTurboButton instead.
        /// </summary>
        private bool hasAzureConection;

        /// <summary>
        /// Gets or sets a value indicating whether HasAzureConection
        /// </summary>
        public bool HasAzureConection
        {
            get { return hasAzureConection; }
            set
            {
                hasAzureConection = value;
                NotifyOfPropertyChange(() => HasAzureConection);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ShowTurboButton
        /// </summary>
        public bool ShowTurboButton { get; set; }
        /// <summary>
        /// Callout shape, size, offset and text are all recomputed together by MouseOverCallOut,
        /// which also creates a new Path on each call.
        /// </summary>
        private Path callOutPathData;

        /// <summary>
        /// Gets or sets CallOutPathData
        /// </summary>
        public Path CallOutPathData
        {
            get { return callOutPathData; }
            set
            {
                callOutPathData = value;
                NotifyOfPropertyChange(() => CallOutPathData);
            }
        }
        private int callOutHeight;

        /// <summary>
        /// Gets or sets CallOutHeight
        /// </summary>
        public int CallOutHeight
        {
            get { return callOutHeight; }
            set
            {
                callOutHeight = value;
                NotifyOfPropertyChange(() => CallOutHeight);
            }
        }
        private int callOutWidth;

        /// <summary>
        /// Gets or sets CallOutWidth
        /// </summary>
        public int CallOutWidth
        {
            get { return callOutWidth; }
            set
            {
                callOutWidth = value;
                NotifyOfPropertyChange(() => CallOutWidth);
            }
        }
        private int callOutTxtblckWidth;

        /// <summary>
        /// Gets or sets CallOutTxtblckWidth
        /// </summary>
        public int CallOutTxtblckWidth
        {
            get { return callOutTxtblckWidth; }
            set
            {
                callOutTxtblckWidth = value;
                NotifyOfPropertyChange(() => CallOutTxtblckWidth);
            }
        }
        private int calOutVerticalOffset;

        /// <summary>
        /// Gets or sets CalOutVerticalOffset
        /// </summary>
        public int CalOutVerticalOffset
        {
            get { return calOutVerticalOffset; }
            set
            {
                calOutVerticalOffset = value;
                NotifyOfPropertyChange(() => CalOutVerticalOffset);
            }
        }
        private string callOutText;

        /// <summary>
        /// Gets or sets CallOutText
        /// </summary>
        public string CallOutText
        {
            get { return callOutText; }
            set
            {
                callOutText = value;
                NotifyOfPropertyChange(() => CallOutText);
            }
        }

        private bool canShowSiteSettings;
        /// <summary>
        /// Gets or sets a value indicating whether CanShowSiteSettings
        /// </summary>
        public bool CanShowSiteSettings
        {
            get { return canShowSiteSettings; }
            set
            {
                canShowSiteSettings = value;
                NotifyOfPropertyChange(() => canShowSiteSettings);
            }
        }
        /// <summary>
        /// The constructor assigns one fully populated instance, and MigrateAssociatedTeam,
        /// UncheckedListContent, FillItemFromContentMigration and NavigateToNextScreen change that
        /// same object in place rather than replacing it.
        /// </summary>
        private ListCopyOption listCopyOption;
        /// <summary>
        /// Gets or sets Content migration list copy options.
        /// </summary>
        public ListCopyOption ListCopyOption
        {
            get { return listCopyOption; }
            set
            {
                listCopyOption = value;
                NotifyOfPropertyChange(() => ListCopyOption);
            }
        }

        /// <summary>
        /// Created in the constructor; IsScheduledMigration reaches it through null-conditional
        /// calls, so if this is null, enabling scheduling does nothing beyond raising the
        /// notification.
        /// </summary>
        private ScheduledMigration.ScheduleConfigurationViewModel scheduleJobConfiguration;
        /// <summary>
        /// Gets or sets ScheduleJobConfiguration
        /// </summary>
        public ScheduledMigration.ScheduleConfigurationViewModel ScheduleJobConfiguration
        {
            get { return scheduleJobConfiguration; }
            set
            {
                scheduleJobConfiguration = value;
                NotifyOfPropertyChange(() => ScheduleJobConfiguration);
            }
        }
        private bool isScheduledMigration;
        /// <summary>
        /// Gets or sets a value indicating whether IsScheduledMigration
        /// </summary>
        public bool IsScheduledMigration
        {
            get { return isScheduledMigration; }
            set
            {
                isScheduledMigration = value;
                NotifyOfPropertyChange(() => IsScheduledMigration);
                // Turning scheduling on adds the buffer time synchronously, then starts the
                // master-job fetch for the current module on the thread pool without awaiting it,
                // so the setter returns before the fetch completes; turning it off does neither.
                if (value)
                {
                    ScheduleJobConfiguration?.AddBufferTime();
                    Task.Run(() => ScheduleJobConfiguration?.FetchMasterJobsAsync(MigrationConfig.MigrationModule));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is from settings
        /// </summary>
        public bool IsFromSettings
        {
            get { return isFromSettings; }
            set
            {
                isFromSettings = value;
                NotifyOfPropertyChange(() => IsFromSettings);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsContentMigration
        /// </summary>
        public bool IsContentMigration
        {
            get { return isContentMigration; }
            set
            {
                isContentMigration = value;
                NotifyOfPropertyChange(() => IsContentMigration);
            }
        }

        /// <summary>
        /// Gets or sets ContentMigrationTemplateMessage
        /// </summary>
        public ContentMigrationTemplateMessage ContentMigrationTemplateMessage { get; set; }

        private bool isFromSettings;
        private bool isContentMigration;
        private string camlQuery;
        /// <summary>
        /// Incremental-load state: NoOfDaysInput holds the raw text typed by the user, NoOfDays its
        /// last accepted parsed value, and incrementalCreatedDateEnum chooses between a day count
        /// and a start date.
        /// </summary>
        private bool _isIncrementalLoadEnabled;
        private IncrementalCreatedDate incrementalCreatedDateEnum;
        private DateTime migrationStartDate;

        private int noOfDays;

        private string noOfDaysInput;

        private string validationError;
        private AdvancedFilterType advancedFilterType;
        private bool showFetchItems;
        private bool isChannelsMigration;
        private bool canShowCamlQuery;
        /// <summary>
        /// Starts collapsed, but the constructor sets it to Visible for every module.
        /// </summary>
        private Visibility turboOptionVisibility = Visibility.Collapsed;

        /// <summary>
        /// MigrationConfig.MigrationModule is read throughout this constructor, so it must already
        /// be set, and ScheduleJobConfiguration must be created before SetIsTeamsModule is called
        /// on it.
        /// </summary>
        public GlobalSettingsViewModel(IEventAggregator eventAggregator, IMigrationBaseFactory migrationBaseFactory, Guid parentId, int nextScreenNumber, bool hasAzureConnection)
            : base(eventAggregator, migrationBaseFactory, parentId)
        {
            NextScreenNumber = nextScreenNumber;
            _azureConnectionManager = IoC.Get<IAzureConnectionManager>();
            // Takes every ItemExistsCopyBehaviour value and then removes CreateCopyOfFile;
            // List.Remove deletes the first match and simply returns false if the value is absent.
            ItemExistsCopyBehaviours = Enum.GetValues(typeof(ItemExistsCopyBehaviour)).Cast<ItemExistsCopyBehaviour>().ToList();
            ItemExistsCopyBehaviours.Remove(ItemExistsCopyBehaviour.CreateCopyOfFile);
            SilentModeActionBehaviour = new SilentModeActionBehaviour();
            // ShowTurboButton has no change notification, so a later assignment would not refresh
            // the view; it takes its value only here.
            ShowTurboButton = hasAzureConnection;
            // Content and Chat modules both count as content migration (Chat: the Teams to Teams
            // content wizard, TeamsContentMigration, whose runs read the template). This decides
            // whether NavigateToNextScreen builds a ContentMigrationTemplateMessage.
            IsContentMigration = IsChatMigration || MigrationConfig.MigrationModule == MigrationModule.ContentMigration;
            TurboOptionVisibility = Visibility.Visible;
            // Defaults select a full copy: list content, permissions, views, forms, columns,
            // navigation, subsites, web parts and associated team are all on, the item limit is
            // off, Versions is 0, and both filter dates are set to the current time.
            ListCopyOption = new ListCopyOption()
            {
                Title = string.Empty,
                IsSingleList = false,
                IsListContent = true,
                IsLimitEnabled = false,
                Versions = 0,
                IsWorkflow = false,
                IsCustomPermissions = true,
                CanCopyViews = true,
                CanCopyForms = true,
                CanCopyColumnsAndContentTypes = true,
                CanMigrateListAndLibraries = true,
                IsActivateFeature = true,
                IsSiteNavigationAndQuickLaunch = true,
                IsSubsites = true,
                IsWebParts = true,
                DependencyCopyLocation = DependencyCopyLocation.CreateWebWithOriginalName,
                WebDependencyLocation = DependencyWebCopyLocation.Default,
                CustomLocationUrl = string.Empty,
                FilterRangeStartDate = DateTime.Now,
                FilterRangeEndDate = DateTime.Now,
                CanIncludeMissingFolders = true,
                CanPreserveVersionNumbers = true,
                CanMigrateAssociatedTeam = true
            };
            ScheduleJobConfiguration = new ScheduledMigration.ScheduleConfigurationViewModel();
            // Teams and Chat modules show the migrated-message option and the site settings; only
            // the Chat modules also reveal the option to add non-existing members.
            if (MigrationConfig.MigrationModule == MigrationModule.TeamsMigration || IsChatMigration)
            {
                CanShowMigratedMessageVisibility = Visibility.Visible;
                CanShowSiteSettings = true;
                if (IsChatMigration)
                {
                    CanAddNonExistingMembersVisibility = Visibility.Visible;
                }
            }
            ScheduleJobConfiguration.SetIsTeamsModule(MigrationConfig.MigrationModule);

            // Nothing has assigned migrationStartDate before this point, so this branch always
            // runs and sets the start date to the current time.
            if (migrationStartDate == DateTime.MinValue || migrationStartDate == default)
            {
                MigrationStartDate = DateTime.Now;
            }

            // noOfDays is still 0 here, so the first branch is skipped and the second assigns
            // DateTime, since the start date was just set. If that changes the enum, its setter
            // sets NoOfDaysInput to "0", which parses cleanly, and ShowInvalidErrorVisibility
            // drops from its initial true to false.
            if (NoOfDays > 0)
            {
                IncrementalCreatedDateEnum = IncrementalCreatedDate.Day;
            }
            else if (MigrationStartDate > DateTime.MinValue && MigrationStartDate != default)
            {
                IncrementalCreatedDateEnum = IncrementalCreatedDate.DateTime;
            }
        }

        /// <summary>The Chat module: the Teams to Teams content wizard names it TeamsContentMigration.</summary>
        private bool IsChatMigration => MigrationConfig.MigrationModule == MigrationModule.ChatMigration || MigrationConfig.MigrationModule == MigrationModule.TeamsContentMigration;

        /// <summary>
        /// For Teams and Chat modules, migrating the associated team switches off navigation,
        /// subsites, feature activation, lists and libraries, list content, workflows, views, and
        /// columns and content types on ListCopyOption; other modules are left unchanged. Nothing
        /// here turns these options back on.
        /// </summary>
        public void MigrateAssociatedTeam()
        {
            if (MigrationConfig.MigrationModule == MigrationModule.TeamsMigration || IsChatMigration)
            {
                ListCopyOption.IsSiteNavigationAndQuickLaunch = false;
                ListCopyOption.IsSubsites = false;
                ListCopyOption.IsActivateFeature = false;
                ListCopyOption.CanMigrateListAndLibraries = false;
                ListCopyOption.IsListContent = false;
                ListCopyOption.IsWorkflow = false;
                ListCopyOption.CanCopyViews = ListCopyOption.CanCopyColumnsAndContentTypes = ListCopyOption.CanCopyViews = false;
            }
        }
        /// <summary>
        /// Sizes a speech-bubble callout from the given width and height. For example, width 200
        /// and height 50 give a text width of 180, x = 80, y = 45 and a vertical offset of -90,
        /// producing the path M 80,45 L90,55 L100,45 L180,45 L180,0 L0,0 L0,45 L80,45.
        /// </summary>
        public void MouseOverCallOut(int width, int height, string callOutText)
        {
            CallOutPathData = new Path();
            CallOutText = callOutText;
            // Geometry path mini-language: a move to the tip's left base point, a 10-unit downward
            // tip, the bottom edge to the right, up to the top edge, across to the left, down the
            // left side, and back to the start.
            string callOutPathFormat = "M {0},{1} L{2},{3} L{4},{5} L{6},{7} L{8},0 L0,0 L0,{9} L{10},{11}";
            CallOutWidth = width;
            CallOutHeight = height;
            CallOutTxtblckWidth = width - 20;
            // Places the tip's left base 10 units before the middle of the text block, so the
            // 20-unit-wide tip is centred under the text.
            int x = (CallOutTxtblckWidth / 2) - 10;
            CalOutVerticalOffset = -x - 10;
            int y = height - 5;
            CallOutPathData.Data = Geometry.Parse(string.Format(callOutPathFormat, x, y, x + 10, y + 10, x + 20, y, CallOutTxtblckWidth, y, CallOutTxtblckWidth, y, x, y));
        }

        /// <summary>
        /// Clears the options that depend on list content (the range filter, the item limit and
        /// version-number preservation) without changing IsListContent itself.
        /// </summary>
        public void UncheckedListContent()
        {
            ListCopyOption.IsFilterByRangeEnabled = false;
            listCopyOption.IsLimitEnabled = false;
            ListCopyOption.CanPreserveVersionNumbers = false;
        }

        /// <summary>
        /// Inverse of the template built in NavigateToNextScreen: each field written there is read
        /// back here, so a field added to one should be added to the other. This does nothing when
        /// no template has been assigned.
        /// </summary>
        public void FillItemFromContentMigration()
        {
            if (ContentMigrationTemplateMessage != null)
            {
                SilentModeActionBehaviour = ContentMigrationTemplateMessage.SilentModeActionBehaviour;
                ListCopyOption.IsFilterByRangeEnabled = ContentMigrationTemplateMessage.IsFilterByRangeEnabled;
                ListCopyOption.FilterByRangeType = ContentMigrationTemplateMessage.FilterByRangeType;
                // If TryParse fails, startDate is DateTime.MinValue and is still assigned. Both
                // this parse and the ToString in NavigateToNextScreen use the current culture, so
                // the round trip works within one culture.
                DateTime.TryParse(ContentMigrationTemplateMessage.FilterRangeStartDate, out DateTime startDate);
                ListCopyOption.FilterRangeStartDate = startDate;
                DateTime.TryParse(ContentMigrationTemplateMessage.FilterRangeEndDate, out DateTime endDate);
                ListCopyOption.FilterRangeEndDate = endDate;
                // A chained assignment that sets both the screen's turbo flag and ListCopyOption's
                // flag from the template.
                IsTurboEnabled = ListCopyOption.IsTurboEnabled = ContentMigrationTemplateMessage.IsTurboEnabled;
                ListCopyOption.IsCustomPermissions = ContentMigrationTemplateMessage.IsUniquePermissions;
                ListCopyOption.IsLimitEnabled = ContentMigrationTemplateMessage.IsLimitEnabled;
                // Sets the query on both ListCopyOption and the screen's CAMLQuery property in a
                // single chained assignment.
                ListCopyOption.CAMLQuery = CAMLQuery = ContentMigrationTemplateMessage.CAMLQuery;
                AdvancedFilterType = ContentMigrationTemplateMessage.AdvancedFilterType;
                listCopyOption.CanPreserveVersionNumbers = ContentMigrationTemplateMessage.CanPreserveVersionNumbers;
                ListCopyOption.Versions = ContentMigrationTemplateMessage.Versions;
                listCopyOption.CanIncludeMissingFolders = ContentMigrationTemplateMessage.CanIncludeMissingFolders;
                ListCopyOption.CanMigrateAssociatedTeam = ContentMigrationTemplateMessage.CanMigrateAssociatedTeam;
            }
        }

        /// <summary>
        /// Gets a value indicating whether CanShowMigratedFromMsg
        /// </summary>
        public bool CanShowMigratedFromMsg
        {
            get { return canShowMigratedFromMsg; }
            set
            {
                canShowMigratedFromMsg = value;
                NotifyOfPropertyChange(() => CanShowMigratedFromMsg);
            }
        }

        /// <summary>
        /// Gets a value indicating whether CanAddNonExistingMembers
        /// </summary>
        public bool CanAddNonExistingMembers
        {
            get { return canAddNonExistingMembers; }
            set
            {
                canAddNonExistingMembers = value;
                NotifyOfPropertyChange(() => CanAddNonExistingMembers);
            }
        }

        /// <summary>
        /// Gets a value indicating whether CanAddNonExistingMembersVisibility
        /// </summary>
        public Visibility CanAddNonExistingMembersVisibility
        {
            get { return canAddNonExistingMembersVisibility; }
            set
            {
                canAddNonExistingMembersVisibility = value;
                NotifyOfPropertyChange(() => CanAddNonExistingMembersVisibility);
            }
        }

        /// <summary>
        /// Gets a value indicating whether CanShowMigratedMessageVisibility
        /// </summary>
        public Visibility CanShowMigratedMessageVisibility
        {
            get { return canShowMigratedMsgVisibility; }
            set
            {
                canShowMigratedMsgVisibility = value;
                NotifyOfPropertyChange(() => CanShowMigratedMessageVisibility);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is incremental load enabled
        /// </summary>
        public bool IsIncrementalLoadEnabled
        {
            // When true, NavigateToNextScreen refuses to proceed while ShowInvalidErrorVisibility
            // is set.
            get => _isIncrementalLoadEnabled;
            set
            {
                if (_isIncrementalLoadEnabled != value)
                {
                    _isIncrementalLoadEnabled = value;
                    NotifyOfPropertyChange(() => IsIncrementalLoadEnabled);
                }
            }
        }

        public IncrementalCreatedDate IncrementalCreatedDateEnum
        {
            get => incrementalCreatedDateEnum;
            set
            {
                // Side effects run only on a real change, and the notification is raised after
                // them, so listeners see the days and start date already adjusted.
                if (incrementalCreatedDateEnum != value)
                {
                    incrementalCreatedDateEnum = value;
                    if (value == IncrementalCreatedDate.Day)
                    {
                        // Choosing a day count resets the start date to now.
                        MigrationStartDate = DateTime.Now;
                    }
                    else if (value == IncrementalCreatedDate.DateTime)
                    {
                        // Choosing a date clears the day count; writing "0" through NoOfDaysInput
                        // also runs its validation, which accepts 0 and clears any error. This
                        // write is skipped if the text is already "0".
                        NoOfDays = 0;
                        NoOfDaysInput = "0";

                        // Fills in a start date only if none has been chosen yet, so an earlier
                        // user choice is kept.
                        if (MigrationStartDate == default || MigrationStartDate == DateTime.MinValue)
                        {
                            MigrationStartDate = DateTime.Now;
                        }
                    }

                    NotifyOfPropertyChange(() => IncrementalCreatedDateEnum);
                }
            }
        }

        public DateTime MigrationStartDate
        {
            get { return migrationStartDate; }
            set
            {
                migrationStartDate = value;
                NotifyOfPropertyChange(() => MigrationStartDate);
            }
        }

        public int NoOfDays
        {
            get { return noOfDays; }
            set
            {
                noOfDays = value;
                NotifyOfPropertyChange(() => NoOfDays);
            }
        }

        /// <summary>
        /// Gets or sets the number of days as string to handle validation
        /// </summary>
        public string NoOfDaysInput
        {
            get => noOfDaysInput;
            set
            {
                // Assigning the same text again does nothing, and the error state from the
                // previous validation remains.
                if (noOfDaysInput != value)
                {
                    noOfDaysInput = value;

                    // Empty or blank text resets NoOfDays to 0 but still flags an error, so with
                    // incremental loading on, navigation stays blocked until a number is entered.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        NoOfDays = 0;
                        ValidationError = "Please enter number of days.";
                        ShowInvalidErrorVisibility = true;
                    }
                    else if (int.TryParse(value, out int result))
                    {
                        // A negative number such as "-3" flags an error and leaves NoOfDays at its
                        // previous value.
                        if (result < 0)
                        {
                            ValidationError = "Number of days cannot be negative.";
                            ShowInvalidErrorVisibility = true;
                        }
                        else
                        {
                            // Valid text such as "7" sets NoOfDays to 7 and clears the error,
                            // which allows navigation.
                            NoOfDays = result;
                            ValidationError = null;
                            ShowInvalidErrorVisibility = false;
                        }
                    }
                    else
                    {
                        // Non-numeric text, or a number outside the int range such as
                        // "3000000000", fails TryParse; NoOfDays is left unchanged.
                        ValidationError = "Please enter a valid number.";
                        ShowInvalidErrorVisibility = true;
                    }

                    NotifyOfPropertyChange(() => NoOfDaysInput);
                }
            }
        }

        public string ValidationError
        {
            get => validationError;
            set
            {
                validationError = value;
                NotifyOfPropertyChange(() => ValidationError);
            }
        }

        /// <summary>
        /// Starts true, so NavigateToNextScreen with incremental loading on is blocked until
        /// NoOfDaysInput has passed validation at least once.
        /// </summary>
        private bool showInvalidErrorVisibility = true;
        /// <summary>
        /// Gets or sets a value indicating whether ShowInvalidErrorVisibility
        /// </summary>
        public bool ShowInvalidErrorVisibility
        {
            get { return showInvalidErrorVisibility; }
            set
            {
                showInvalidErrorVisibility = value;
                NotifyOfPropertyChange(() => ShowInvalidErrorVisibility);
            }
        }

        /// <summary>
        /// Gets or sets AdvancedFilterType
        /// </summary>
        public AdvancedFilterType AdvancedFilterType
        {
            get { return advancedFilterType; }
            set
            {
                advancedFilterType = value;
                NotifyOfPropertyChange(() => AdvancedFilterType);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating advanced filters.
        /// </summary>
        public bool ShowFetchItems
        {
            get { return showFetchItems; }
            set
            {
                showFetchItems = value;
                NotifyOfPropertyChange(() => ShowFetchItems);
            }
        }
        /// <summary>
        /// Gets or sets a value indicating channels migration flag
        /// </summary>
        public bool IsItemMigration
        {
            get { return isChannelsMigration; }
            set
            {
                isChannelsMigration = value;
                NotifyOfPropertyChange(() => IsItemMigration);
            }
        }
        /// <summary>
        /// Gets or sets a value indicating can show caml query
        /// </summary>
        public bool CanShowCamlQuery
        {
            get { return canShowCamlQuery; }
            set
            {
                canShowCamlQuery = value;
                NotifyOfPropertyChange(() => CanShowCamlQuery);
            }
        }

        public Visibility TurboOptionVisibility
        {
            get { return turboOptionVisibility; }
            set
            {
                turboOptionVisibility = value;
                NotifyOfPropertyChange(() => TurboOptionVisibility);
            }
        }
        /// <summary>
        /// Filled from the template by FillItemFromContentMigration; at navigation it goes into the
        /// new template for content migration, or into ListCopyOption.CAMLQuery otherwise.
        /// </summary>
        public string CAMLQuery
        {
            get { return camlQuery; }
            set
            {
                camlQuery = value;
                NotifyOfPropertyChange(() => CAMLQuery);
            }
        }
        public CAMLQueryBuilder.Models.Query Query { get; set; }
        /// <summary>
        /// Commits the screen's choices and asks for the next screen. The template built here must
        /// stay field-for-field in step with FillItemFromContentMigration.
        /// </summary>
        public void NavigateToNextScreen()
        {
            // Returns silently, with nothing committed or published, when incremental loading is
            // on and the day count is invalid.
            if (IsIncrementalLoadEnabled)
            {
                if (ShowInvalidErrorVisibility)
                {
                    return;
                }
            }

            // Turbo is committed to both the list options and the global MigrationConfig before
            // the template copies it from ListCopyOption.
            ListCopyOption.IsTurboEnabled = IsTurboEnabled;
            MigrationConfig.IsTurbo = IsTurboEnabled;
            // Migration from content migration settings
            if (IsContentMigration)
            {
                // Update content migration settings object
                ContentMigrationTemplateMessage = new ContentMigrationTemplateMessage()
                {
                    SilentModeActionBehaviour = SilentModeActionBehaviour,
                    IsFilterByRangeEnabled = ListCopyOption.IsFilterByRangeEnabled,
                    FilterByRangeType = ListCopyOption.FilterByRangeType,
                    FilterRangeStartDate = ListCopyOption.FilterRangeStartDate.ToString(),
                    FilterRangeEndDate = ListCopyOption.FilterRangeEndDate.ToString(),
                    IsTurboEnabled = ListCopyOption.IsTurboEnabled,
                    IsUniquePermissions = ListCopyOption.IsCustomPermissions,
                    IsLimitEnabled = ListCopyOption.IsLimitEnabled,
                    CAMLQuery = CAMLQuery,
                    AdvancedFilterType = AdvancedFilterType,
                    CanPreserveVersionNumbers = listCopyOption.CanPreserveVersionNumbers,
                    Versions = ListCopyOption.Versions,
                    CanIncludeMissingFolders = listCopyOption.CanIncludeMissingFolders,
                    CanMigrateAssociatedTeam = listCopyOption.CanMigrateAssociatedTeam
                };
                // On this branch only AdvancedFilterType reaches ListCopyOption, and the query
                // travels in the template instead of ListCopyOption.CAMLQuery.
                ListCopyOption.AdvancedFilterType = AdvancedFilterType;
            }
            else
            {
                // Non-content modules receive the query on ListCopyOption, and their
                // AdvancedFilterType is left as it was.
                ListCopyOption.CAMLQuery = CAMLQuery;
            }
            // The message tells subscribers which screen number to show and which parent view
            // model the move belongs to.
            var navigatationMessage = new WPF.App.Messages.NavigationMessage { ScreenNumber = NextScreenNumber, ViewModelId = ParentViewModelId };
            // Caliburn.Micro's PublishOnCurrentThread runs the handlers synchronously on the
            // calling thread, so navigation has been handled by the time this returns.
            EventAggregator.PublishOnCurrentThread(navigatationMessage);
        }
    }
}
