/*
 * Backs the copy-options dialog that collects the settings for one migration run and turns them
 * into the messages that start a migration or generate a PowerShell script. The constructor sets
 * defaults, then decides which option rows are visible from the action type (pre-migration,
 * post-migration or other) and the migration module. Column and content-type mappings come from
 * the child mapping dialogs the user opens. Any still unset are filled by GetMappings just before
 * use, either from mappings saved in MappingsStore or by matching source and target fields and
 * content types by name. StartContentMigration and GeneratePoweShellScript both call GetMappings
 * and then the two PrepareAndGet message builders, so both paths send the same settings.
 * ShowQueryBuilder and ExportItems work on the source list directly, through the query builder
 * dialog and an Excel export.
 */
using AutoMapper;
using Caliburn.Micro;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Templates;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder.Models;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Cyrenex.SPMigrator.WPF.App.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs
{
    /// <summary>
    /// Members used here without a declaration in this class, such as IsBusy, MigrationConfig,
    /// ParentViewModelId and Proceed, are inherited from DialogBase. Most properties only store a
    /// value and raise a change notification. The few with extra logic are IsTurboEnabled,
    /// ReplaceWith, ShowFileSystemAdvancedOptions, FilterRangeStartDate, IsLimitEnabled and
    /// IsScheduledMigration.
    /// </summary>
    public class PropertyTemplateDialogViewModel : DialogBase
    {
        #region Variables
        bool showTurboButton = false;
        bool isTurboEnabled;
        Visibility turboModeMsgVisibility;
        bool canExtractOfficeProperties;
        string replaceWith;
        string specialChars;
        bool isLimitto256;
        bool canAllowSpecialChars;
        bool showFileSystemAdvancedOptions;
        bool isFilterByRangeEnabled;
        DateTime filterRangeStartDate;
        DateTime filterRangeEndDate;
        bool showFetchItems;
        TimeStamps filterByRangeType;
        SilentModeActionBehaviour silentModeActionBehaviour;
        MigrationModule migrationModule;
        Visibility incrementalLoadVisibility;
        bool isDefaultUserOrGrpMappings;
        bool isUniquePermissions;
        bool canMigrateShortcuts;
        bool isCheckUnsavedData;
        Visibility checkUnsavedDataVisibility;
        bool isLimitEnabled;
        bool canPreserveVersionNumbers;
        string versions;
        Visibility contentModuleRowsVisibility;
        Visibility cAMLQueryVisibility;
        string buttonText;
        bool isScheduledMigration;
        Visibility scheduledVisibility;
        bool pdfFilesVisibility;
        string popupTitle;
        Visibility warningErrBehaviourVisibility;
        Visibility anomaliesVisibility;
        Visibility defaultCopyVisibility;
        /// <summary>
        /// Carries the source and target connections, site URLs and lists. The SharePoint fetches,
        /// the mapping-store keys and the mapping dialogs in this class all read from it, and the
        /// constructor sets it before any of them can run.
        /// </summary>
        Cyrenex.SPMigrator.Helper.ViewModel.ContentMigrationInputPackage InputDataPackage { get; set; }
        Visibility limitCharectersVisibility;
        Visibility turboModeVisibility;
        ScheduleConfigurationViewModel scheduleJobConfiguration;
        bool checkItemLvlPermissions;
        bool canConsiderSharingLinks = false;
        bool canConsiderExternalSharingLinks = false;
        Visibility limitNoOfVersionsVisibility;
        Visibility canMigrateShortcutsVisibility;
        bool canShowTimeStamps;
        bool showAdvancedFilters;
        AdvancedFilterType advancedEnumFilterType;
        bool canIncludeMissingFolders;
        /// <summary>
        /// Starts collapsed. The constructor shows it only for FileSystemToO365 when the action
        /// type is neither pre-migration nor post-migration.
        /// </summary>
        Visibility canShowIncludeHiddenFiles = Visibility.Collapsed;
        bool canShowPermissionLvlMappings;
        /// <summary>
        /// Copied unchanged into the template message as the sharing-link default password for Box
        /// runs.
        /// </summary>
        string sharingLinkDefaultPwd;
        SPGroupType selectedBoxGroupType;
        /// <summary>
        /// Filled only for BoxToO365, so the list stays null for every other module.
        /// </summary>
        List<SPGroupType> spGrpTypes;
        bool isAdminAccount;
        bool canIncludeHiddenFiles;
        /// <summary>
        /// Default label texts. The constructor swaps both for check wording when a
        /// FileSystemToO365 dialog opens in post-migration.
        /// </summary>
        string copyPermissionsHeader = "Do you want to copy permissions";
        string officePdfLabelText = "Extract properties from Office/PDF files";
        bool canShowPowerShellBtn;
        bool isPostImportMigration;

        #endregion Variables

        #region Properties

        /// <summary>
        /// SrcListItemsId, SrcFolderUrl and SrcListViewId narrow the source selection. They are
        /// passed unchanged to the query builder and to the export query, and SrcListItemsId also
        /// goes to the list-to-list script generator.
        /// </summary>
        public List<string> SrcListItemsId { get; set; }
        public string SrcFolderUrl { get; set; }
        public string DestFolderUrl { get; set; }
        public string SrcListViewId { get; set; }
        /// <summary>
        /// A new id for each dialog instance, passed to the child mapping dialogs together with
        /// ParentViewModelId. The messages this dialog produces are tagged with ParentViewModelId,
        /// not with this id.
        /// </summary>
        Guid CurrentViewModelId { get; set; }
        public bool ShowTurboButton
        {
            get => showTurboButton;
            set
            {
                showTurboButton = value;
                NotifyOfPropertyChange(() => ShowTurboButton);
            }
        }
        public bool ShowMapContentType { get; set; }
        /// <summary>
        /// The requested value is stored first. On a trial license it is then forced back to false
        /// and the turbo message is shown. The change notification is raised in both cases, so a
        /// bound toggle re-reads false. Turning turbo off later does not hide the message again.
        /// </summary>
        public bool IsTurboEnabled
        {
            get => isTurboEnabled;
            set
            {
                isTurboEnabled = value;
                if (value)
                {
                    if (Services.MigratorClientContext.Current.LicenseInfo.IsTrial)
                    {
                        isTurboEnabled = false;
                        TurboModeMsgVisibility = Visibility.Visible;
                    }
                }

                NotifyOfPropertyChange(() => IsTurboEnabled);
            }
        }
        public Visibility TurboModeMsgVisibility
        {
            get => turboModeMsgVisibility;
            set
            {
                turboModeMsgVisibility = value;
                NotifyOfPropertyChange(() => TurboModeMsgVisibility);
            }
        }
        public bool CanExtractOfficeProperties
        {
            get => canExtractOfficeProperties;
            set
            {
                canExtractOfficeProperties = value;
                NotifyOfPropertyChange(() => CanExtractOfficeProperties);
            }
        }
        /// <summary>
        /// A value is accepted only when all four conditions hold: it is not ".", the forbidden
        /// list is loaded, the value is not in that list, and it is at most one character long.
        /// Anything else is dropped with no notification and the old value stays. Example: "_" and
        /// "" are stored, while "#" (in the list) and "ab" (two characters) are ignored.
        /// </summary>
        public string ReplaceWith
        {
            get => replaceWith;
            set
            {
                if (value != ".")
                {
                    // While SpecialCharacters is null every write is ignored, which is why the
                    // constructor loads the list before assigning "_".
                    if (SpecialCharacters == null)
                        return;
                    if (SpecialCharacters.FirstOrDefault(s => s == value) == null)
                    {
                        if (value.Length <= 1)
                        {
                            replaceWith = value;
                            NotifyOfPropertyChange(() => ReplaceWith);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null until PopulateSpecialCharacters runs. The constructor calls it only for
        /// file-system, manual and cloud modules, so in SharePoint-to-SharePoint modules
        /// ReplaceWith stays null.
        /// </summary>
        List<string> SpecialCharacters { get; set; }
        public string SpecialChars
        {
            get => specialChars;
            set
            {
                specialChars = value;
                NotifyOfPropertyChange(() => SpecialChars);
            }
        }

        public bool IsLimitto256
        {
            get => isLimitto256;
            set
            {
                isLimitto256 = value;
                NotifyOfPropertyChange(() => IsLimitto256);
            }
        }

        public bool CanAllowSpecialChars
        {
            get => canAllowSpecialChars;
            set
            {
                canAllowSpecialChars = value;
                NotifyOfPropertyChange(() => CanAllowSpecialChars);
            }
        }

        /// <summary>
        /// Also drives LimitCharectersVisibility. Setting this to true after the constructor has
        /// collapsed that row makes the character-limit option visible again.
        /// </summary>
        public bool ShowFileSystemAdvancedOptions
        {
            get => showFileSystemAdvancedOptions;
            set
            {
                showFileSystemAdvancedOptions = value;
                LimitCharectersVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                NotifyOfPropertyChange(() => ShowFileSystemAdvancedOptions);
            }
        }

        public bool IsFilterByRangeEnabled
        {
            get => isFilterByRangeEnabled;
            set
            {
                isFilterByRangeEnabled = value;
                NotifyOfPropertyChange(() => IsFilterByRangeEnabled);
            }
        }

        /// <summary>
        /// Pushes the end date forward when the new start is later, so start never passes end.
        /// Example: end on day 5 and start set to day 8 moves end to day 8. Moving the start
        /// earlier leaves the end alone. FilterRangeEndDate does not compare itself with the start,
        /// so an earlier end can still be typed.
        /// </summary>
        public DateTime FilterRangeStartDate
        {
            get => filterRangeStartDate;
            set
            {
                filterRangeStartDate = value;

                //if filter start date is changed, end date should have minimum date as start date.
                if (value > FilterRangeEndDate)
                    FilterRangeEndDate = value;

                NotifyOfPropertyChange(() => FilterRangeStartDate);
            }
        }

        public DateTime FilterRangeEndDate
        {
            get => filterRangeEndDate;
            set
            {
                filterRangeEndDate = value;
                NotifyOfPropertyChange(() => FilterRangeEndDate);
            }
        }

        public bool ShowFetchItems
        {
            get => showFetchItems;
            set
            {
                showFetchItems = value;
                NotifyOfPropertyChange(() => ShowFetchItems);
            }
        }

        /// <summary>
        /// Overwritten with TimeStamps.Others for DropBoxToO365 every time a template message is
        /// built, whatever the user picked.
        /// </summary>
        public TimeStamps FilterByRangeType
        {
            get => filterByRangeType;
            set
            {
                filterByRangeType = value;
                NotifyOfPropertyChange(() => FilterByRangeType);
            }
        }

        public SilentModeActionBehaviour SilentModeActionBehaviour
        {
            get => silentModeActionBehaviour;
            set
            {
                silentModeActionBehaviour = value;
                NotifyOfPropertyChange(() => SilentModeActionBehaviour);
            }
        }

        /// <summary>
        /// Null means no column mapping has been chosen yet. MapColumns fills it from the column
        /// mapping dialog; otherwise GetMappings loads saved or default mappings just before use,
        /// for the SharePoint list and site modules only.
        /// </summary>
        public List<SKFieldMappingInfo> ColumnMappings { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, and GetMappings treats Count == 0 as not
        /// loaded. GetFileSystemColumnMappings appends to it instead of replacing it.
        /// </summary>
        public List<SKFieldMappingInfo> FileSystemColumnMappings { get; set; }
        /// <summary>
        /// Maps each source content type to its matched target, or to null when no match was found.
        /// A null dictionary means the mapping has not been loaded yet.
        /// </summary>
        public XmlDictionary<SKContentTypeBase, SKContentTypeBase> ContentTypeMapping { get; set; }
        public MigrationModule MigrationModule
        {
            get => migrationModule;
            set
            {
                migrationModule = value;
                NotifyOfPropertyChange(() => MigrationModule);
            }
        }

        public Visibility IncrementalLoadVisibility
        {
            get => incrementalLoadVisibility;
            set
            {
                incrementalLoadVisibility = value;
                NotifyOfPropertyChange(() => IncrementalLoadVisibility);
            }
        }

        public bool IsDefaultUserOrGrpMappings
        {
            get => isDefaultUserOrGrpMappings;
            set
            {
                isDefaultUserOrGrpMappings = value;
                NotifyOfPropertyChange(() => IsDefaultUserOrGrpMappings);
            }
        }

        public bool IsUniquePermissions
        {
            get => isUniquePermissions;
            set
            {
                isUniquePermissions = value;
                NotifyOfPropertyChange(() => IsUniquePermissions);
            }
        }

        public bool CanMigrateShortcuts
        {
            get => canMigrateShortcuts;
            set
            {
                canMigrateShortcuts = value;
                NotifyOfPropertyChange(() => CanMigrateShortcuts);
            }
        }

        public bool IsCheckUnsavedData
        {
            get => isCheckUnsavedData;
            set
            {
                isCheckUnsavedData = value;
                NotifyOfPropertyChange(() => IsCheckUnsavedData);
            }
        }

        public Visibility CheckUnsavedDataVisibility
        {
            get => checkUnsavedDataVisibility;
            set
            {
                checkUnsavedDataVisibility = value;
                NotifyOfPropertyChange(() => CheckUnsavedDataVisibility);
            }
        }

        /// <summary>
        /// Enabling sets Versions to "1" and disabling sets it to "0", discarding any typed count.
        /// Either way it re-enables CanPreserveVersionNumbers.
        /// </summary>
        public bool IsLimitEnabled
        {
            get => isLimitEnabled; set
            {
                isLimitEnabled = value;
                Versions = value == true ? "1" : "0";
                CanPreserveVersionNumbers = true;
                NotifyOfPropertyChange(() => IsLimitEnabled);
            }
        }

        public bool CanPreserveVersionNumbers
        {
            get => canPreserveVersionNumbers;
            set
            {
                canPreserveVersionNumbers = value;
                NotifyOfPropertyChange(() => CanPreserveVersionNumbers);
            }
        }

        public string Versions
        {
            get => versions;
            set
            {
                versions = value;
                NotifyOfPropertyChange(() => Versions);
            }
        }

        public Visibility ContentModuleRowsVisibility
        {
            get => contentModuleRowsVisibility;
            set
            {
                contentModuleRowsVisibility = value;
                NotifyOfPropertyChange(() => ContentModuleRowsVisibility);
            }
        }

        public Visibility CAMLQueryVisibility
        {
            get => cAMLQueryVisibility;
            set
            {
                cAMLQueryVisibility = value;
                NotifyOfPropertyChange(() => CAMLQueryVisibility);
            }
        }

        public string ButtonText
        {
            get => buttonText;
            set
            {
                buttonText = value;
                NotifyOfPropertyChange(() => ButtonText);
            }
        }

        /// <summary>
        /// Switches the action button between SCHEDULE and COPY. It then starts loading the
        /// scheduled items on a thread-pool task that is not awaited, so errors there never reach
        /// this setter. The task reads ScheduleJobConfiguration, which the constructor creates
        /// last.
        /// </summary>
        public bool IsScheduledMigration
        {
            get => isScheduledMigration;
            set
            {
                isScheduledMigration = value;
                ButtonText = value == true ? "SCHEDULE" : "COPY";
                NotifyOfPropertyChange(() => IsScheduledMigration);
                Task.Run(() => ScheduleJobConfiguration.GetScheduledItemsAsync());
            }
        }

        public Visibility ScheduledVisibility
        {
            get => scheduledVisibility;
            set
            {
                scheduledVisibility = value;
                NotifyOfPropertyChange(() => ScheduledVisibility);
            }
        }

        /// <summary>
        /// After construction this is true only for FileSystemToO365, because the module rule in
        /// the constructor runs after the action-type switch.
        /// </summary>
        public bool PdfFilesVisibility
        {
            get => pdfFilesVisibility;
            set
            {
                pdfFilesVisibility = value;
                NotifyOfPropertyChange(() => PdfFilesVisibility);
            }
        }

        public string PopupTitle
        {
            get => popupTitle;
            set
            {
                popupTitle = value;
                NotifyOfPropertyChange(() => PopupTitle);
            }
        }

        public Visibility WarningErrBehaviourVisibility
        {
            get => warningErrBehaviourVisibility;
            set
            {
                warningErrBehaviourVisibility = value;
                NotifyOfPropertyChange(() => WarningErrBehaviourVisibility);
            }
        }

        /// <summary>
        /// Column headers from an Excel import, or null when there was none. A non-null value makes
        /// turbo and scheduling visible for the manual module. It also makes file-system mappings
        /// start from these headers instead of from a saved mapping.
        /// </summary>
        List<string> SourceColsByExcel { get; set; }

        public Visibility AnomaliesVisibility
        {
            get => anomaliesVisibility;
            set
            {
                anomaliesVisibility = value;
                NotifyOfPropertyChange(() => AnomaliesVisibility);
            }
        }

        public Visibility DefaultCopyVisibility
        {
            get => defaultCopyVisibility;
            set
            {
                defaultCopyVisibility = value;
                NotifyOfPropertyChange(() => DefaultCopyVisibility);
            }
        }

        public Visibility LimitCharectersVisibility
        {
            get => limitCharectersVisibility;
            set
            {
                limitCharectersVisibility = value;
                NotifyOfPropertyChange(() => LimitCharectersVisibility);
            }
        }
        /// <summary>
        /// query keeps the builder model so the query builder can reopen with the previous filters.
        /// cAMLQuery keeps the text the builder produced, and that text goes into the template
        /// message.
        /// </summary>
        public CAMLQueryBuilder.Models.Query query { get; set; }
        string cAMLQuery { get; set; }
        public SKListViewDetail ViewDetail { get; set; }
        public Visibility TurboModeVisibility
        {
            get => turboModeVisibility;
            set
            {
                turboModeVisibility = value;
                NotifyOfPropertyChange(() => TurboModeVisibility);
            }
        }

        public ScheduleConfigurationViewModel ScheduleJobConfiguration
        {
            get => scheduleJobConfiguration;
            set
            {
                scheduleJobConfiguration = value;
                NotifyOfPropertyChange(() => ScheduleJobConfiguration);
            }
        }

        public bool CheckItemLvlPermissions
        {
            get => checkItemLvlPermissions;
            set
            {
                checkItemLvlPermissions = value;
                NotifyOfPropertyChange(() => CheckItemLvlPermissions);
            }
        }

        public Visibility LimitNoOfVersionsVisibility
        {
            get => limitNoOfVersionsVisibility;
            set
            {
                limitNoOfVersionsVisibility = value;
                NotifyOfPropertyChange(() => LimitNoOfVersionsVisibility);
            }
        }

        public Visibility CanMigrateShortcutsVisibility
        {
            get => canMigrateShortcutsVisibility;
            set
            {
                canMigrateShortcutsVisibility = value;
                NotifyOfPropertyChange(() => CanMigrateShortcutsVisibility);
            }
        }

        public bool CanShowTimeStamps
        {
            get => canShowTimeStamps;
            set
            {
                canShowTimeStamps = value;
                NotifyOfPropertyChange(() => CanShowTimeStamps);
            }
        }

        public bool ShowAdvancedFilters
        {
            get => showAdvancedFilters;
            set
            {
                showAdvancedFilters = value;
                NotifyOfPropertyChange(() => ShowAdvancedFilters);
            }
        }

        public AdvancedFilterType AdvancedFilterType
        {
            get => advancedEnumFilterType;
            set
            {
                advancedEnumFilterType = value;
                NotifyOfPropertyChange(() => AdvancedFilterType);
            }
        }

        public bool CanIncludeMissingFolders
        {
            get => canIncludeMissingFolders;
            set
            {
                canIncludeMissingFolders = value;
                NotifyOfPropertyChange(() => CanIncludeMissingFolders);
            }
        }

        public bool CanShowPermissionLvlMappings
        {
            get => canShowPermissionLvlMappings;
            set
            {
                canShowPermissionLvlMappings = value;
                NotifyOfPropertyChange(() => CanShowPermissionLvlMappings);
            }
        }

        /// <summary>
        /// Handed to the permission level mapping dialog's view before that dialog opens.
        /// </summary>
        public string BoxLoginUserName { get; set; }
        public string SharingLinkDefaultPwd
        {
            get => sharingLinkDefaultPwd;
            set
            {
                sharingLinkDefaultPwd = value;
                NotifyOfPropertyChange(() => SharingLinkDefaultPwd);
            }
        }

        public SPGroupType SelectedBoxGroupType
        {
            get => selectedBoxGroupType;
            set
            {
                selectedBoxGroupType = value;
                NotifyOfPropertyChange(() => SelectedBoxGroupType);
            }
        }

        public List<SPGroupType> SPGrpTypes
        {
            get => spGrpTypes;
            set
            {
                spGrpTypes = value;
                NotifyOfPropertyChange(() => SPGrpTypes);
            }
        }

        public bool CanConsiderSharingLinks
        {
            get => canConsiderSharingLinks;
            set
            {
                canConsiderSharingLinks = value;
                NotifyOfPropertyChange(() => CanConsiderSharingLinks);
            }
        }

        public bool CanConsiderExternalSharingLinks
        {
            get => canConsiderExternalSharingLinks;
            set
            {
                canConsiderExternalSharingLinks = value;
                NotifyOfPropertyChange(() => CanConsiderExternalSharingLinks);
            }
        }

        public bool IsAdminAccount
        {
            get => isAdminAccount;
            set
            {
                isAdminAccount = value;
                NotifyOfPropertyChange(() => IsAdminAccount);
            }
        }

        public Visibility CanShowIncludeHiddenFiles
        {
            get => canShowIncludeHiddenFiles;
            set
            {
                canShowIncludeHiddenFiles = value;
                NotifyOfPropertyChange(() => CanShowIncludeHiddenFiles);
            }
        }

        public bool CanIncludeHiddenFiles
        {
            get => canIncludeHiddenFiles;
            set
            {
                canIncludeHiddenFiles = value;
                NotifyOfPropertyChange(() => CanIncludeHiddenFiles);
            }
        }

        /// <summary>
        /// Source items chosen upstream for each cloud or file-system module. Only the list for the
        /// module in MigrationConfig.MigrationModule is passed to the script generator.
        /// </summary>
        public List<Cyrenex.SPMigrator.SKModels.Cloud.GDItem> GDItems { get; set; }

        public List<Cyrenex.SPMigrator.Services.Cloud.DropBox.FileSystemObject> DropBoxItems { get; set; }
        public List<Cyrenex.SPMigrator.SKModels.Cloud.BoxItem> BoxItems { get; set; }
        public List<Cyrenex.SPMigrator.SKModels.Cloud.OneDriveItem> OneDriveItems { get; set; }
        public List<FileInformation> FileSystemHierarchy { get; set; }

        public bool CanShowPowerShellBtn
        {
            get => canShowPowerShellBtn;
            set
            {
                canShowPowerShellBtn = value;
                NotifyOfPropertyChange(() => CanShowPowerShellBtn);
            }
        }

        public bool IsPostImportMigration
        {
            get => isPostImportMigration;
            set
            {
                isPostImportMigration = value;
                NotifyOfPropertyChange(() => IsPostImportMigration);
            }
        }

        public string CopyPermissionsHeader
        {
            get => copyPermissionsHeader;
            set
            {
                copyPermissionsHeader = value;
                NotifyOfPropertyChange(() => CopyPermissionsHeader);
            }
        }

        public string OfficePdfLabelText
        {
            get => officePdfLabelText;
            set
            {
                officePdfLabelText = value;
                NotifyOfPropertyChange(() => OfficePdfLabelText);
            }
        }
        #endregion Properties



        #region Methods
        /// <summary>
        /// Order matters here: defaults first, then the action-type switch, then module rules that
        /// can override the switch. Example: FileSystemToO365 with ActionType.Migration ends with
        /// hidden files shown, IsUniquePermissions false, and the file-name options and PDF
        /// extraction shown. ReplaceWith is "_", scheduling, warning handling and the PowerShell
        /// button are visible, and permission level mapping is hidden.
        /// </summary>
        public PropertyTemplateDialogViewModel(
            Services.Factory.IMigrationBaseFactory migrationBaseFactory,
            IEventAggregator eventAggregator,
            Cyrenex.SPMigrator.Helper.ViewModel.ContentMigrationInputPackage inputDataPackage,
            Guid parentViewModelId,
            MigrationModule migrationModule,
            List<string> srcColsByExcel = null)
        {
            MigrationBaseFactory = migrationBaseFactory;
            Versions = "0";
            ButtonText = "COPY";
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            EventAggregator = eventAggregator;
            SourceColsByExcel = srcColsByExcel;
            AnomaliesVisibility = DefaultCopyVisibility = Visibility.Visible;
            // Subscribes so this dialog receives aggregator messages. StartContentMigration
            // unsubscribes before handing the run off.
            EventAggregator.Subscribe(this);
            // The end date is assigned first and the start date second. Because both are equal,
            // the start setter does not move the end.
            FilterRangeStartDate = FilterRangeEndDate = DateTime.Now;
            InputDataPackage = inputDataPackage;
            ParentViewModelId = parentViewModelId;
            CurrentViewModelId = Guid.NewGuid();
            MigrationModule = migrationModule;
            // Collapsed here and reopened by the module rules below. LimitCharectersVisibility in
            // particular comes back through the ShowFileSystemAdvancedOptions setter.
            ContentModuleRowsVisibility = LimitCharectersVisibility = CheckUnsavedDataVisibility = Visibility.Collapsed;
            TurboModeVisibility = Visibility.Visible;
            CheckItemLvlPermissions = true;
            FileSystemColumnMappings = new List<SKFieldMappingInfo>();
            SilentModeActionBehaviour = new SilentModeActionBehaviour();
            CanPreserveVersionNumbers = true;
            ShowFetchItems = true;
            // The action type picks the title and hides options that do not apply.
            // ActionType.Migration and any other value fall to the default branch.
            switch (MigrationConfig.ActionType)
            {
                case ActionType.PreMigration:
                    PopupTitle = "PreMigration Copy Options";
                    break;

                case ActionType.PostMigration:
                    PopupTitle = "PostMigration Copy Options";
                    AnomaliesVisibility = TurboModeVisibility = Visibility.Collapsed;
                    // A post-migration file-system run relabels the permission and Office/PDF
                    // options with check wording and hides the default copy row.
                    if (MigrationModule == MigrationModule.FileSystemToO365)
                    {
                        IsPostImportMigration = true;
                        CopyPermissionsHeader = "Check Permissions";
                        OfficePdfLabelText = "Check Office/PDF files properties";
                        DefaultCopyVisibility = Visibility.Collapsed;
                    }
                    else if (MigrationModule == MigrationModule.GoogleDriveToO365 || MigrationModule == MigrationModule.DropBoxToO365 || MigrationModule == MigrationModule.BoxToO365 || MigrationModule == MigrationModule.OneDriveToO365)
                    {
                        ButtonText = "CONTINUE";
                        DefaultCopyVisibility = Visibility.Collapsed;
                        ShowTurboButton = false;
                        PdfFilesVisibility = true;
                    }
                    break;

                default:
                    CanShowIncludeHiddenFiles = MigrationModule == MigrationModule.FileSystemToO365 ? Visibility.Visible : Visibility.Collapsed;
                    PopupTitle = "Copy Options";
                    break;
            }
            // File-system imports default to not copying unique permissions; every other module
            // defaults to copying them.
            IsUniquePermissions = !(MigrationModule == MigrationModule.FileSystemToO365);
            ShowMapContentType = IsDefaultUserOrGrpMappings = true;

            // File-system, manual and cloud sources get the file-name options (special characters,
            // 256-character limit) and no CAML query. SharePoint list and site modules get the
            // content rows, incremental load and advanced filters instead.
            if (MigrationModule == MigrationModule.FileSystemToO365 || MigrationModule == MigrationModule.BoxToO365 || MigrationModule == MigrationModule.ManualProcess || IsFromCloud())
            {
                ShowFileSystemAdvancedOptions = CanAllowSpecialChars = true;
                PdfFilesVisibility = MigrationModule == MigrationModule.FileSystemToO365 ? true : false;
                // Must run before ReplaceWith is assigned, because the setter ignores every write
                // while the list is null.
                PopulateSpecialCharacters();
                ReplaceWith = "_";
                // Incremental load is hidden, and the fetch-items option kept, only for the manual
                // module.
                IncrementalLoadVisibility = MigrationModule == MigrationModule.ManualProcess ? Visibility.Collapsed : Visibility.Visible;
                ShowFetchItems = MigrationModule == MigrationModule.ManualProcess ? true : false;
                CAMLQueryVisibility = Visibility.Collapsed;
            }
            else
            {
                ContentModuleRowsVisibility = IncrementalLoadVisibility = Visibility.Visible;
                ShowAdvancedFilters = true;
            }

            // Script generation is offered only when the action type is Migration, and never for
            // the manual module.
            CanShowPowerShellBtn = MigrationConfig.ActionType == ActionType.Migration && MigrationModule != MigrationModule.ManualProcess;

            // DoNothing is added to the item-exists choices except in pre-migration.
            // MergeFileVersions is removed from that list for every dialog near the end of the
            // constructor.
            if (MigrationConfig.ActionType != ActionType.PreMigration)
                ItemExistsCopyBehaviours.Add(ItemExistsCopyBehaviour.DoNothing);

            // Pre-migration between SharePoint lists or sites hides shortcuts, turbo, incremental
            // load and version limits, and shows the unsaved-data check instead.
            if (MigrationConfig.ActionType == ActionType.PreMigration && (MigrationModule == MigrationModule.S2SmartMapping || MigrationModule == MigrationModule.S2SmartMappingForSite))
            {
                CanMigrateShortcutsVisibility = TurboModeVisibility = IncrementalLoadVisibility = LimitNoOfVersionsVisibility = Visibility.Collapsed;
                CheckUnsavedDataVisibility = Visibility.Visible;
            }

            // DropBox hides the timestamp choice. PrepareAndGetContentTemplateMessage forces
            // FilterByRangeType to Others for the same module.
            CanShowTimeStamps = !(MigrationModule == MigrationModule.DropBoxToO365);

            // For the manual module with Excel headers, turbo becomes visible, and scheduling too
            // when the action type is Migration. Without headers, turbo is hidden for that module.
            var manaulExcelImport = (SourceColsByExcel != null && MigrationModule == MigrationModule.ManualProcess);
            if (MigrationModule == MigrationModule.ManualProcess)
                TurboModeVisibility = SourceColsByExcel == null ? Visibility.Collapsed : Visibility.Visible;

            ScheduledVisibility = (MigrationModule == MigrationModule.FileSystemToO365 || manaulExcelImport) && MigrationConfig.ActionType == ActionType.Migration ?
                Visibility.Visible : Visibility.Collapsed;

            WarningErrBehaviourVisibility = MigrationConfig.ActionType == ActionType.Migration ? Visibility.Visible : Visibility.Collapsed;
            TurboModeMsgVisibility = Visibility.Collapsed;

            // For Box, sharing links are on by default and the group type choices are every
            // SPGroupType value. AllShareLinkUserSites is removed when the destination does not
            // use access-token authentication.
            if (MigrationModule == MigrationModule.BoxToO365)
            {
                CanConsiderSharingLinks = true;
                SPGrpTypes = Enum.GetValues(typeof(SPGroupType)).Cast<SPGroupType>().ToList();
                if (!MigrationConfig.DestinationConnection.IsAccessTokenAuth)
                    SPGrpTypes.Remove(SPGroupType.AllShareLinkUserSites);
            }

            // Created last. The IsScheduledMigration setter starts a task that reads this
            // property, so that flag must not be set before this line.
            ScheduleJobConfiguration = new ScheduleConfigurationViewModel();
            ItemExistsCopyBehaviours.Remove(ItemExistsCopyBehaviour.MergeFileVersions);
            // Permission level mapping is offered only for the four cloud modules.
            CanShowPermissionLvlMappings = IsFromCloud();
            CanIncludeMissingFolders = true;
        }

        /// <summary>
        /// True for Google Drive, DropBox, Box and OneDrive imports. File-system and manual imports
        /// are not counted.
        /// </summary>
        bool IsFromCloud() => (MigrationModule == MigrationModule.GoogleDriveToO365 || MigrationModule == MigrationModule.DropBoxToO365 || MigrationModule == MigrationModule.BoxToO365 || MigrationModule == MigrationModule.OneDriveToO365);

        /// <summary>
        /// Fills the forbidden replacement list and the hint text from the same 16 entries. With
        /// only "&amp;" and "/" in the list, the hint would read "(Ex: &amp;, /)".
        /// </summary>
        void PopulateSpecialCharacters()
        {
            SpecialCharacters = new List<string>() { "&", "/", "\\", ":", "*", "?", "\"", "<", ">", "|", "#", "{", "}", "%", "~", ";" };
            SpecialChars = string.Join(", ", SpecialCharacters.ToArray());
            SpecialChars = $"(Ex: {SpecialChars})";
        }

        private async Task GetSavedFileSystemColumnMappings()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("GetSavedFileSystemColumnMappings: get saved file system column mappings started");

                // Saved file-system mappings are keyed by the target site URL plus the target list
                // URL, with no source part.
                var key = InputDataPackage.TargetList.SiteUrl + InputDataPackage.TargetList.Url;
                SKFileSystemPropertyMapping columnMappings = MappingsStore.GetSavedMappings<SKFileSystemPropertyMapping>(SKConstant.FileSystemPropPath, key);
                // Defaults are built when nothing is saved, when Excel headers were supplied, or
                // for the manual module. A saved mapping is reused only when it exists, there are
                // no Excel headers and the module is not manual.
                if (!(columnMappings != null && SourceColsByExcel == null) || MigrationModule == MigrationModule.ManualProcess)
                {
                    await GetDefaultFileSystemColumnMappings();//ManualExcelProcess works based on prop template defined
                }
                else
                {
                    // The saved destination columns are matched again against the saved source
                    // column names. Each one that ends up with mapped fields is appended to
                    // FileSystemColumnMappings.
                    GetFileSystemColumnMappings(columnMappings?.SourceColumns, columnMappings?.DestinationColumns.MapCollectionTo<Cyrenex.SPMigrator.SKModels.Mapping.PropertiesColumnMapping, PropertiesColumnMapping>().ToList());
                }

                MigrationConfig.Logger.LogInfoMessage("GetSavedFileSystemColumnMappings: get saved file system column mappings completed");
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
                // Rethrown after logging, so a failure reaches GetMappings and then the catch of
                // the caller that started it.
                throw;
            }
        }

        /// <summary>
        /// The key joins the source site and list URLs with the target site and list URLs through
        /// "::", so the same pair of lists finds the same saved mapping. With nothing saved,
        /// defaults are built from both lists' content types. A saved mapping is replayed as
        /// stored, with isDefaultMappings false. Failures are logged and swallowed, which can leave
        /// ContentTypeMapping null.
        /// </summary>
        public async Task GetSavedContentTypeMappings()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("GetSavedContentTypeMappings: get saved content type mappings started");
                var key = InputDataPackage.SourceList.SiteUrl + InputDataPackage.SourceList.Url + "::" + InputDataPackage.TargetList.SiteUrl + InputDataPackage.TargetList.Url;
                SKContentTypeMapping contentTypeMappings = MappingsStore.GetSavedMappings<SKContentTypeMapping>(SKConstant.ContentMappingPath, key);
                if (contentTypeMappings == null)
                {
                    await GetDefaultContentTypeMappings();
                }
                else
                {
                    GetContentTypeMappings(contentTypeMappings?.SourceContentTypes.MapCollectionTo<Cyrenex.SPMigrator.SKModels.Mapping.ContentTypeMapping, ContentTypeMapping>().ToList(), contentTypeMappings?.DestContentType.MapCollectionTo<VMContentType, SKContentTypeBase>().ToList(), false);
                }

                MigrationConfig.Logger.LogInfoMessage("GetSavedContentTypeMappings: get saved content type mappings completed");
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Uses the same key as the content type mappings. A saved mapping replaces ColumnMappings
        /// with one entry per saved destination column, whose DestField is that column's
        /// SourceField. With nothing saved, the defaults are appended instead. Errors are logged
        /// and swallowed.
        /// </summary>
        public async Task GetSavedColumnMappings()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("GetSavedColumnMappings: get saved column mappings started");
                var key = InputDataPackage.SourceList.SiteUrl + InputDataPackage.SourceList.Url + "::" + InputDataPackage.TargetList.SiteUrl + InputDataPackage.TargetList.Url;
                SKColumnMapping columnMappings = MappingsStore.GetSavedMappings<SKColumnMapping>(SKConstant.ColumnMappingPath, key);
                if (columnMappings == null)
                {
                    await GetDefaultColumnMappings();
                }
                else
                {
                    ColumnMappings = new List<SKFieldMappingInfo>();

                    List<PropertiesColumnMapping> destinationColumns = columnMappings?.DestinationColumns.MapCollectionTo<Cyrenex.SPMigrator.SKModels.Mapping.PropertiesColumnMapping, PropertiesColumnMapping>().ToList();
                    foreach (PropertiesColumnMapping mappedColumn in destinationColumns)
                    {
                        ColumnMappings.Add(new SKFieldMappingInfo()
                        {
                            DestField = mappedColumn.SourceField,
                            MappedSourceFields = mappedColumn.MappedFields
                        });
                    }
                }

                MigrationConfig.Logger.LogInfoMessage("GetSavedColumnMappings: get saved column mappings completed");
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Two synthetic source content types, File and Folder, with the ids given here, stand in
        /// for the source side and are matched against the target list. IsBusy and the completion
        /// log sit in finally, so they also run on failure, and the exception is then rethrown.
        /// </summary>
        private async Task GetDefalutFileSystemContentTypeMappings()
        {

            try
            {
                MigrationConfig.Logger.LogInfoMessage("GetDefalutFileSystemContentTypeMappings: Fetching default file system content type mappings started");
                IsBusy = true;
                // Source Content Types
                var sourceContentTypes = new BindableCollection<ContentTypeMapping>();
                var sourceFileContentType = new ContentTypeMapping();

                VMContentType contentType = new VMContentType
                {
                    Name = "File",
                    IsItem = true,
                    Id = "0x01"
                };

                sourceFileContentType.SourceContentType = contentType;

                sourceContentTypes.Add(sourceFileContentType);

                var sourceFolderContentType = new ContentTypeMapping();

                var contentTypeFolder = new VMContentType
                {
                    Name = "Folder",
                    IsItem = false,
                    Id = "0x0120"
                };

                sourceFolderContentType.SourceContentType = contentTypeFolder;

                sourceContentTypes.Add(sourceFolderContentType);


                // Looked up under the target URLs alone, unlike the SharePoint content type key,
                // which joins source and target.
                var contentTypes = MappingsStore.GetSavedMappings<SKContentTypeMapping>(SKConstant.ContentMappingPath, InputDataPackage.TargetList.SiteUrl + InputDataPackage.TargetList.Url);

                if (contentTypes == null)
                {
                    // Fetched on a worker thread. The list id string is parsed with new Guid,
                    // which throws for a malformed id and so ends up in the rethrowing catch.
                    var targetColumns = await Task.Run(() => SPContentFactory(InputDataPackage.TargetConnection, InputDataPackage.TargetSiteUrl, MigrationBaseFactory).GetListContentTypes(new Guid(InputDataPackage.TargetList.ID), InputDataPackage.TargetList.Name));

                    var targetContentTypes = new BindableCollection<VMContentType>(targetColumns.Select(c => c.MapTo<VMContentType>()).ToList());

                    foreach (ContentTypeMapping sourceContentType in sourceContentTypes)
                    {
                        // Exact, case-sensitive name match. A target list without a "File" or
                        // "Folder" content type leaves that target null.
                        VMContentType targetContentType = targetContentTypes.FirstOrDefault(tct => tct.Name.Equals(sourceContentType.SourceContentType.Name));
                        sourceContentType.TargetContentType = targetContentType;
                    }

                    GetFileSystemContentTypeMappings(sourceContentTypes, targetContentTypes.ToList());
                }
                else
                {
                    // A saved mapping is rebuilt from scratch, and pairs saved without a target
                    // are dropped instead of stored as null.
                    ContentTypeMapping = new XmlDictionary<SKContentTypeBase, SKContentTypeBase>();
                    foreach (var item in contentTypes.SourceContentTypes)
                    {
                        if (item.TargetContentType != null)
                            ContentTypeMapping.Add(item.SourceContentType.MapTo<SKContentTypeBase>(), item.TargetContentType.MapTo<SKContentTypeBase>());
                    }
                }

            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
                throw;
            }
            finally
            {
                IsBusy = false;
                MigrationConfig.Logger.LogInfoMessage("GetDefalutFileSystemContentTypeMappings: Fetching default file system content type mappings completed");
            }
        }

        /// <summary>
        /// Replaces ContentTypeMapping so that every source type has an entry: its preset target,
        /// else a target with the same name, else null. Example: sources File and Folder against
        /// targets Document and Folder give File→null and Folder→Folder.
        /// </summary>
        private void GetFileSystemContentTypeMappings(BindableCollection<ContentTypeMapping> sourceContentTypes, List<VMContentType> targetContentTypes)
        {
            MigrationConfig.Logger.LogInfoMessage("GetFileSystemContentTypeMappings: Fetching file system content types mappings started");

            ContentTypeMapping = new XmlDictionary<SKContentTypeBase, SKContentTypeBase>();
            foreach (ContentTypeMapping item in sourceContentTypes)
            {
                if (item.TargetContentType != null)
                    ContentTypeMapping.Add(item.SourceContentType.MapTo<SKContentTypeBase>(), item.TargetContentType.MapTo<SKContentTypeBase>());
                else
                {
                    VMContentType targetContentType = targetContentTypes.FirstOrDefault(tct => tct.Name.Equals(item.SourceContentType.Name));
                    if (targetContentType != null)
                    {
                        ContentTypeMapping.Add(item.SourceContentType.MapTo<SKContentTypeBase>(), targetContentType.MapTo<SKContentTypeBase>());
                    }
                    else
                        ContentTypeMapping.Add(item.SourceContentType.MapTo<SKContentTypeBase>(), null);
                }
            }

            MigrationConfig.Logger.LogInfoMessage("GetFileSystemContentTypeMappings: Fetching file system content types mappings completed");
        }

        /// <summary>
        /// Both lists' content types are fetched on worker threads. Source types are wrapped with
        /// an empty target, so GetContentTypeMappings in default mode searches a target for each
        /// one.
        /// </summary>
        async Task GetDefaultContentTypeMappings()
        {
            MigrationConfig.Logger.LogInfoMessage("GetDefaultContentTypeMappings: Fetching default content types mappings started");
            var srcColumns = await Task.Run(() => SPContentFactory(InputDataPackage.SourceConnetion, InputDataPackage.SourceSiteUrl, MigrationBaseFactory).GetListContentTypes(new Guid(InputDataPackage.SourceList.ID), InputDataPackage.SourceList.Name));
            var sourceContentTypes = srcColumns.Select(CreateContentTypeMapping).ToList();

            var targetContentTypes = await Task.Run(() => SPContentFactory(InputDataPackage.TargetConnection, InputDataPackage.TargetSiteUrl, MigrationBaseFactory).GetListContentTypes(new Guid(InputDataPackage.TargetList.ID), InputDataPackage.TargetList.Name));
            GetContentTypeMappings(sourceContentTypes, targetContentTypes, true);

            MigrationConfig.Logger.LogInfoMessage("GetDefaultContentTypeMappings: Fetching default content types mappings completed");
        }

        /// <summary>
        /// Does nothing when either list is null, and adds to an existing dictionary rather than
        /// replacing it. In default mode, a source with no preset target is matched by exact name.
        /// Failing that, if its parent id is a key of
        /// BuiltInContentTypes.SharePointBuiltInContentTypes, it takes the first target with the
        /// same parent id, ignoring case. Otherwise it maps to null. Outside default mode, the
        /// preset target is stored as given.
        /// </summary>
        void GetContentTypeMappings(List<ContentTypeMapping> sourceContentTypes, List<SKContentTypeBase> targetContentTypes, bool isDefaultMappings = false)
        {
            if (sourceContentTypes != null && targetContentTypes != null)
            {
                if (ContentTypeMapping == null)
                    ContentTypeMapping = new XmlDictionary<SKContentTypeBase, SKContentTypeBase>();

                foreach (ContentTypeMapping sourceContentType in sourceContentTypes)
                {
                    if (sourceContentType.TargetContentType == null && isDefaultMappings)
                    {
                        SKContentTypeBase targetContentType = targetContentTypes.FirstOrDefault(tct => tct.Name.Equals(sourceContentType.SourceContentType.Name));
                        // Records the name match on the source entry as well, so the entry itself
                        // carries the chosen target.
                        sourceContentType.TargetContentType = targetContentType.MapTo<VMContentType>();

                        if (targetContentType != null)
                        {
                            ContentTypeMapping.Add(sourceContentType.SourceContentType.MapTo<SKContentTypeBase>(), targetContentType);
                        }
                        else if (new SKContentTypeId(sourceContentType.SourceContentType?.Id).Parent.Value != null && BuiltInContentTypes.SharePointBuiltInContentTypes.ContainsKey(new SKContentTypeId(sourceContentType.SourceContentType.Id).Parent.Value))
                        {
                            SKContentTypeBase onlybuiltinContentType = targetContentTypes.FirstOrDefault(tct => tct.Id.Parent.Value.Equals(new SKContentTypeId(sourceContentType.SourceContentType.Id).Parent.Value, StringComparison.InvariantCultureIgnoreCase));
                            ContentTypeMapping.Add(sourceContentType.SourceContentType.MapTo<SKContentTypeBase>(), onlybuiltinContentType);
                        }
                        else
                            ContentTypeMapping.Add(sourceContentType.SourceContentType.MapTo<SKContentTypeBase>(), null);
                    }
                    else
                    {
                        ContentTypeMapping.Add(sourceContentType.SourceContentType.MapTo<SKContentTypeBase>(), sourceContentType.TargetContentType.MapTo<SKContentTypeBase>());
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a fetched source type as a view model with an empty target slot for default
        /// matching to fill.
        /// </summary>
        private ContentTypeMapping CreateContentTypeMapping(SKContentTypeBase skContentType)
        {
            var column = new ContentTypeMapping
            {
                SourceContentType = skContentType.MapTo<VMContentType>(),
                TargetContentType = null
            };

            return column;
        }

        /// <summary>
        /// Fills FileSystemColumnMappings by matching each destination column against the given
        /// source column names. It appends and never clears the list.
        /// </summary>
        private void GetFileSystemColumnMappings(List<string> sourceColumns, List<PropertiesColumnMapping> destinationColumns)
        {
            int index = 0;
            foreach (PropertiesColumnMapping destinationColumn in destinationColumns)
            {
                // Matches case-insensitively, first on the target's internal name and then on its
                // display name. Example: a target with internal name "DocOwner" and display name
                // "Document Owner", against source columns "Title" and "docowner", picks
                // "docowner".
                string mappedColumn = sourceColumns.FirstOrDefault(sc => sc.ToLower().Equals(destinationColumn.InternalName.ToLower()));
                if (mappedColumn == null)
                    mappedColumn = sourceColumns.FirstOrDefault(sc => sc.ToLower().Equals(destinationColumn.Name.ToLower()));

                if (mappedColumn != null)
                {
                    // A multi-valued column gets the match inserted at the front of MappedColumns.
                    // A single-valued column only gets MappedColumn.
                    if (destinationColumn.IsMulti)
                    {
                        destinationColumns[index].MappedColumns.Insert(0, mappedColumn);
                        destinationColumns[index].MappedColumn = mappedColumn;
                    }
                    else
                        destinationColumns[index].MappedColumn = mappedColumn;

                    // MappedFields is replaced by a single field whose internal name is the
                    // matched source column name.
                    destinationColumns[index].MappedFields = new List<SKField>() { new SKField() { InternalName = mappedColumn } };
                }

                // Only columns with at least one mapped field are appended. An unmatched column
                // keeps whatever MappedFields it arrived with, so a saved mapping can still
                // contribute here.
                if (destinationColumns[index].MappedFields.Count > 0)
                    FileSystemColumnMappings.Add(new SKFieldMappingInfo()
                    {
                        DestField = destinationColumn.SourceField,
                        MappedSourceFields = destinationColumns[index].MappedFields
                    });

                // index follows the foreach position, so destinationColumns[index] is the element
                // currently being iterated.
                index++;
            }
        }

        /// <summary>
        /// isAlreadyPopupOpened stops a second mapping dialog from being started while this call
        /// runs. The SharePoint list and site modules get column mapping; every other module gets
        /// file-system mapping.
        /// </summary>
        public void MapFields()
        {
            if (isAlreadyPopupOpened)
                return;
            try
            {
                isAlreadyPopupOpened = true;
                if (MigrationModule == MigrationModule.S2SmartMapping || MigrationModule == MigrationModule.S2SmartMappingForSite)
                    MapColumns();
                else
                    MapFileSystemColumns();
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                isAlreadyPopupOpened = false;
            }
        }

        /// <summary>
        /// Passes the Excel headers so the dialog can offer them as source columns. On Ok the
        /// returned list replaces FileSystemColumnMappings, and once it is non-empty GetMappings
        /// stops loading saved mappings. Cancel keeps the current list.
        /// </summary>
        public async void MapFileSystemColumns()
        {
            FileSystemPropertyMappingDialogViewModel fileSystemMappingDialog = new FileSystemPropertyMappingDialogViewModel(MigrationBaseFactory, EventAggregator, CurrentViewModelId, InputDataPackage, MigrationModule, SourceColsByExcel);
            ModalPopupResult dialogResult = await DialogManager.ShowModalPopup(fileSystemMappingDialog, this);
            if (dialogResult.Result == MetroDialogResult.Ok)
            {
                FileSystemColumnMappingMessage message = (FileSystemColumnMappingMessage)dialogResult.Data;
                FileSystemColumnMappings = message.ColumnMappings;
            }
        }

        /// <summary>
        /// On Ok the dialog's mappings replace ColumnMappings, which GetMappings then leaves alone.
        /// Cancel keeps whatever was there, including null.
        /// </summary>
        public async void MapColumns()
        {
            IsBusy = true;
            ColumnMappingDialogViewModel columnMappingDialog = new ColumnMappingDialogViewModel(MigrationBaseFactory, EventAggregator, CurrentViewModelId, ParentViewModelId, InputDataPackage, MigrationModule);
            ModalPopupResult dialogResult = await DialogManager.ShowModalPopup(columnMappingDialog, this);
            if (dialogResult.Result == MetroDialogResult.Ok)
            {
                ColumnMappingMessage message = (ColumnMappingMessage)dialogResult.Data;
                ColumnMappings = message.ColumnMappings;
            }
            IsBusy = false;
        }

        /// <summary>
        /// The result is written to MigrationConfig.PermisssionLevelMappings only on Ok, so cancel
        /// leaves any earlier mappings in place.
        /// </summary>
        public async void MapPermissionLevels()
        {
            try
            {
                IsBusy = true;
                // The last argument is false only for Box. The confirmed permission level mappings
                // are stored on the shared MigrationConfig, not on this dialog. A cloud import has no
                // SharePoint source: the levels its shared links give are named as the destination names them.
                var levelSource = InputDataPackage.SourceConnetion ?? InputDataPackage.TargetConnection;
                // The source factory uses the source connection and site URL when there is a
                // source connection, and otherwise the target connection with its own SiteUrl. The
                // destination factory uses TargetConnection.SiteUrl, not
                // InputDataPackage.TargetSiteUrl.
                Dialogs.PermissionsMappingsDialog.PermissionsMappingDialogViewModel permissionsMappingDialogViewModel = new Dialogs.PermissionsMappingsDialog.PermissionsMappingDialogViewModel(EventAggregator, SPContentFactory(levelSource, InputDataPackage.SourceConnetion != null ? InputDataPackage.SourceSiteUrl : levelSource.SiteUrl, MigrationBaseFactory), SPContentFactory(InputDataPackage.TargetConnection, InputDataPackage.TargetConnection.SiteUrl, MigrationBaseFactory), MigrationConfig, !(MigrationModule == MigrationModule.BoxToO365));
                permissionsMappingDialogViewModel.PermissionMappingDialogView.BoxLoginUserName = BoxLoginUserName;
                ModalPopupResult PermissionsMappingDialogViewModel = await DialogManager.ShowModalPopup(permissionsMappingDialogViewModel, this);
                if (PermissionsMappingDialogViewModel.Result == MetroDialogResult.Ok)
                {
                    MigrationConfig.PermisssionLevelMappings = (List<SKPermission>)PermissionsMappingDialogViewModel.Data;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// On Ok the returned dictionary replaces ContentTypeMapping, so GetMappings will not
        /// rebuild it.
        /// </summary>
        public async void MapContentTypes()
        {
            IsBusy = true;
            ContentTypeMappingDialogViewModel contentTypeMappingDialog = new ContentTypeMappingDialogViewModel(MigrationBaseFactory, EventAggregator, CurrentViewModelId, ParentViewModelId, InputDataPackage, MigrationModule);
            ModalPopupResult dialogResult = await DialogManager.ShowModalPopup(contentTypeMappingDialog, this);
            if (dialogResult.Result == MetroDialogResult.Ok)
            {
                ContentTypeMappingMessage message = (ContentTypeMappingMessage)dialogResult.Data;
                ContentTypeMapping = message.ContentTypeMapping;
            }
            IsBusy = false;
        }

        /// <summary>
        /// A CAML-filtered list-to-list run is refused up front with an info dialog. Otherwise the
        /// user chooses whether credentials go into the script, and the script is built and shown
        /// in its own dialog. Every error is logged and swallowed.
        /// </summary>
        public async void GeneratePoweShellScript()
        {
            if (AdvancedFilterType == AdvancedFilterType.CAMLQuery && MigrationModule == MigrationModule.S2SmartMapping)
            {
                ConfirmDialogViewModel dialog = new ConfirmDialogViewModel("Info", "As of now, CAML Query is not supported in the PowerShell Migrations. Please try with different configuration.", "OK",
                    default(DialogButtons), 80, true);
                await DialogManager.ShowModalPopup(dialog, this);
                return;
            }

            try
            {
                IsBusy = true;
                Dialogs.ConfirmOptionsDialog.ConfirmOptionsDialogViewModel confirmOptionsDialog = new Dialogs.ConfirmOptionsDialog.ConfirmOptionsDialogViewModel()
                {
                    Message = "Include password in script",
                    ShowInfoIcon = true,
                    InfoMsg = "The credentials of the logged in user will be included in the generated script in an Encrypted format to skip manually providing the credentials again at the script execution time."
                };

                // For list-to-list runs, both ends must use browser authentication. For other
                // modules one end is enough, and null connections are skipped.
                switch (MigrationModule)
                {
                    case MigrationModule.S2SmartMapping:
                        confirmOptionsDialog.IsBrowserAuth = MigrationConfig.SourceConnection.AuthenticationType == AuthenticationType.Browser && MigrationConfig.DestinationConnection.AuthenticationType == AuthenticationType.Browser;
                        break;

                    default:
                        confirmOptionsDialog.IsBrowserAuth = (InputDataPackage.SourceConnetion != null && InputDataPackage.SourceConnetion.AuthenticationType == AuthenticationType.Browser) || (InputDataPackage.TargetConnection != null && InputDataPackage.TargetConnection.AuthenticationType == AuthenticationType.Browser);
                        break;
                }

                ModalPopupResult confirmOptionsDialogResult = await DialogManager.ShowModalPopup(confirmOptionsDialog, this);
                if (confirmOptionsDialogResult.Result == MetroDialogResult.Ok)
                {
                    // Mappings not yet chosen are loaded here just as before a real migration, so
                    // the script carries the same mappings.
                    await GetMappings();
                    if (MigrationModule == MigrationModule.DropBoxToO365)
                    {
                        // The same override PrepareAndGetContentTemplateMessage applies. Setting
                        // it here also updates the bound property before the script is built.
                        FilterByRangeType = TimeStamps.Others;
                    }
                    Dialogs.PowerShellScriptGenerationDialogViewModel powerShellScriptGenerationDialog = new Dialogs.PowerShellScriptGenerationDialogViewModel(MigrationBaseFactory);

                    // The generator is taken from the factory for each call and disposed once the
                    // script text has been produced.
                    using (Services.Contracts.ISKScriptGenerator scriptGenerator = MigrationBaseFactory.GetInstance<Services.Contracts.ISKScriptGenerator>())
                    {
                        string scriptTxt = string.Empty;
                        // Switches on MigrationConfig.MigrationModule, not on this dialog's
                        // MigrationModule. Modules without a case, such as S2SmartMappingForSite
                        // and ManualProcess, leave the script empty. Each generator runs on a
                        // worker thread, and the message builders run inside that same lambda.
                        switch (MigrationConfig.MigrationModule)
                        {
                            case MigrationModule.S2SmartMapping:
                                // This branch reads ViewDetail.ViewName, so ViewDetail must be set
                                // before a list-to-list script is generated.
                                scriptTxt = await Task.Run(() => scriptGenerator.GenerateContentMigrationScript(SrcListItemsId, PrepareAndGetContentTemplateMessage(), InputDataPackage.SourceList.ID, InputDataPackage.TargetList.ID, DestFolderUrl, ViewDetail.ViewName, confirmOptionsDialog.IsChecked));
                                break;
                            case MigrationModule.GoogleDriveToO365:
                                scriptTxt = await Task.Run(() => scriptGenerator.GenerateGoogleDriveImportScript(GDItems, InputDataPackage.TargetList, DestFolderUrl, PrepareAndGetImportCopyOptionsMessage(), PrepareAndGetContentTemplateMessage(), confirmOptionsDialog.IsChecked));
                                break;
                            case MigrationModule.DropBoxToO365:
                                scriptTxt = await Task.Run(() => scriptGenerator.GenerateDropBoxImportScript(DropBoxItems, InputDataPackage.TargetList, DestFolderUrl, PrepareAndGetImportCopyOptionsMessage(), PrepareAndGetContentTemplateMessage(), confirmOptionsDialog.IsChecked));
                                break;
                            case MigrationModule.BoxToO365:
                                scriptTxt = await Task.Run(() => scriptGenerator.GenerateBoxImportScript(BoxItems, InputDataPackage.TargetList, DestFolderUrl, PrepareAndGetImportCopyOptionsMessage(), PrepareAndGetContentTemplateMessage(), confirmOptionsDialog.IsChecked));
                                break;
                            case MigrationModule.OneDriveToO365:
                                scriptTxt = await Task.Run(() => scriptGenerator.GenerateOneDriveImportScript(OneDriveItems, InputDataPackage.TargetList, DestFolderUrl, PrepareAndGetImportCopyOptionsMessage(), PrepareAndGetContentTemplateMessage(), confirmOptionsDialog.IsChecked));
                                break;
                            case MigrationModule.FileSystemToO365:
                                scriptTxt = await Task.Run(() => scriptGenerator.GenerateFileSystemImportScript(FileSystemHierarchy, InputDataPackage.TargetList, DestFolderUrl, PrepareAndGetImportCopyOptionsMessage(), PrepareAndGetContentTemplateMessage(), confirmOptionsDialog.IsChecked));
                                break;
                        }
                        powerShellScriptGenerationDialog.Script = scriptTxt;
                    }

                    await DialogManager.ShowModalPopup(powerShellScriptGenerationDialog, this);
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Seeds the builder with the current source selection. After Initialize it restores the
        /// last accepted query from copies: new collections and cloned filters and order-bys, so
        /// edits made in a cancelled session do not touch the stored query.
        /// </summary>
        public async void ShowQueryBuilder()
        {
            try
            {
                IsBusy = true;
                QueryBuilderViewModel qbvm = new QueryBuilderViewModel(MigrationBaseFactory, InputDataPackage, EventAggregator);
                qbvm.CAMLQueryView.ViewDetail = ViewDetail;
                qbvm.CAMLQueryView.SrcListItemsId = SrcListItemsId;
                qbvm.CAMLQueryView.SrcFolderUrl = SrcFolderUrl;
                qbvm.CAMLQueryView.SrcListViewId = SrcListViewId;
                qbvm.CAMLQueryView.IsCmQueryOptionsVisible = true;

                await qbvm.CAMLQueryView.Initialize();

                if (query != null)
                {
                    qbvm.CAMLQueryView.Query.SelectedFields = new BindableCollection<SKField>(query.SelectedFields);
                    qbvm.CAMLQueryView.Query.AllFields = new BindableCollection<SKField>(query.AllFields);
                    qbvm.CAMLQueryView.Query.Filters = new BindableCollection<CAMLQueryBuilder.Models.Filter>(query.Filters.Select(c => qbvm.CAMLQueryView.CloneFilters(c)));
                    qbvm.CAMLQueryView.Query.OrderBys = new BindableCollection<OrderBy>(query.OrderBys.Select(c => qbvm.CAMLQueryView.CloneOrderBys(c)));
                    // Only one query option is restored: AllFilesAndFolders when it was on,
                    // otherwise OnlyFiles.
                    if (query.QueryOptions.ContentMigrationQueryoptions.AllFilesAndFolders)
                    {
                        qbvm.CAMLQueryView.Query.QueryOptions.ContentMigrationQueryoptions.AllFilesAndFolders = query.QueryOptions.ContentMigrationQueryoptions.AllFilesAndFolders;

                    }
                    else
                        qbvm.CAMLQueryView.Query.QueryOptions.ContentMigrationQueryoptions.OnlyFiles = query.QueryOptions.ContentMigrationQueryoptions.OnlyFiles;
                    qbvm.CAMLQueryView.QueryOutput = cAMLQuery;
                }

                ModalPopupResult dialogResult = await DialogManager.ShowModalPopup(qbvm, this);
                // Ok stores both the CAML text and the builder model for next time. Cancel clears
                // the builder's query and keeps the previously stored pair.
                if (dialogResult.Result == MetroDialogResult.Ok)
                {
                    cAMLQuery = dialogResult.Data.ToString();
                    query = qbvm.CAMLQueryView.Query;
                }
                else
                {
                    qbvm.CAMLQueryView.Query = null;
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches both lists' mappable fields on worker threads and drops the fields whose
        /// lower-cased internal name is in duplicacyList. It then pairs each target column with a
        /// source column and appends the result to ColumnMappings, creating the list if it is null.
        /// </summary>
        public async Task GetDefaultColumnMappings()
        {
            MigrationConfig.Logger.LogInfoMessage("GetDefaultColumnMappings: Fetching default column mappings started");
            var duplicacyList = new List<string> { "linktitle", "linktitlenomenu", "docicon" };

            var srcColumns = await Task.Run(() => SPContentFactory(InputDataPackage.SourceConnetion, InputDataPackage.SourceSiteUrl, MigrationBaseFactory).GetColumnMappingFields(InputDataPackage.SourceList.ID, true));
            var targetColumns = await Task.Run(() => SPContentFactory(InputDataPackage.TargetConnection, InputDataPackage.TargetSiteUrl, MigrationBaseFactory).GetColumnMappingFields(InputDataPackage.TargetList.ID, false));

            var sourceColumns = new List<PropertiesColumnMapping>(srcColumns.Where(f => duplicacyList.All(i => i != f.InternalName.ToLowerInvariant())).Select<SKField, PropertiesColumnMapping>(i => CreatePropertyColumn(i)).ToList());
            var destinationColumns = new List<PropertiesColumnMapping>(targetColumns.Where(f => duplicacyList.All(i => i != f.InternalName.ToLowerInvariant())).Select<SKField, PropertiesColumnMapping>(i => CreatePropertyColumn(i)).ToList());
            int index = 0;
            foreach (PropertiesColumnMapping item in destinationColumns)
            {
                // Match order is internal name ignoring case, then field Id, then display name
                // ignoring case, and each step also requires an equal type string. Example: a
                // target "Title" of type Text takes a source "title" of type Text by the first
                // rule, even when their Ids differ.
                PropertiesColumnMapping temp = sourceColumns.FirstOrDefault(sc => sc.InternalName.ToLower().Equals(item.InternalName.ToLower()) && sc.Type.Equals(item.Type)) ??
                                    sourceColumns.FirstOrDefault(sc => sc.Id.Equals(item.Id) && sc.Type.Equals(item.Type)) ??
                                    sourceColumns.FirstOrDefault(sc => sc.Name.ToLower().Equals(item.Name.ToLower()) && (sc.Type != null && sc.Type.Equals(item.Type)));
                if (temp != null)
                {
                    // MappedColumns already holds a null placeholder from CreatePropertyColumn, so
                    // a multi-valued match is added after that placeholder.
                    if (item.IsMulti)
                        destinationColumns[index].MappedColumns.Add(temp.Name);
                    else
                        destinationColumns[index].MappedColumn = temp.Name;

                    destinationColumns[index].MappedFields.Add(temp.SourceField);

                    //Disable the selected source column
                    temp.IsMapped = true;
                }
                index++;
            }

            if (ColumnMappings == null)
                ColumnMappings = new List<SKFieldMappingInfo>();

            // Every target column is appended, matched or not. Unmatched ones carry an empty
            // MappedSourceFields list.
            foreach (PropertiesColumnMapping item in destinationColumns)
            {
                ColumnMappings.Add(new SKFieldMappingInfo()
                {
                    DestField = item.SourceField,

                    MappedSourceFields = item.MappedFields
                });
            }
            MigrationConfig.Logger.LogInfoMessage("GetDefaultColumnMappings: Fetching default column mappings completed");
        }

        /// <summary>
        /// Copies the field's display name, internal name, id, type string and uniqueness, with a
        /// null multi-value flag read as false. SharePoint columns start MappedColumns with one
        /// null entry, while file-system columns start it empty. MappedFields always starts as an
        /// empty list.
        /// </summary>
        public PropertiesColumnMapping CreatePropertyColumn(SKField field, bool forFieleSystem = false)
        {
            var propertyColumn = new PropertiesColumnMapping
            {
                Name = field.DisplayName,
                InternalName = field.InternalName,
                Id = field.Id,
                Type = field.FieldTypeAsString,
                IsMulti = field.AllowMultipleValues.GetValueOrDefault(),
                IsUnique = field.EnforceUniqueValues,
                SourceField = field,
                MappedColumns = new BindableCollection<string>()
            };
            if (!forFieleSystem)
                propertyColumn.MappedColumns.Add(null);

            propertyColumn.MappedFields = new List<SKField>();
            return propertyColumn;
        }

        /// <summary>
        /// Loads any missing mappings, builds both messages and hands them to Proceed. Errors are
        /// published to the parent view model as an ExceptionPublishMessage on the UI thread and
        /// then logged. IsBusy is cleared in finally on every path.
        /// </summary>
        public async void StartContentMigration()
        {
            try
            {
                // A scheduled time already passed shows the schedule box's overdue message instead.
                if (IsScheduledMigration && !ScheduleJobConfiguration.IsValidDate())
                    return;
                MigrationConfig.Logger.LogInfoMessage("StartContentMigration: started migration ");
                IsBusy = true;
                await GetMappings();
                var contentMigrationTemplateMessage = PrepareAndGetContentTemplateMessage();

                // Unsubscribed before Proceed, so this dialog stops receiving aggregator messages
                // once the run is handed off.
                UnsubscribeEventAggregator();

                Proceed(contentMigrationTemplateMessage, PrepareAndGetImportCopyOptionsMessage());
            }
            catch (Exception ex)
            {
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage
                {
                    ViewModelId = ParentViewModelId,
                    Exception = ex,
                    ExceptionMsg = ex.Message
                });
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fills only what the user has not set through a mapping dialog. For the list and site
        /// modules that means ColumnMappings and ContentTypeMapping when null. For every other
        /// module it means ContentTypeMapping when null and FileSystemColumnMappings when empty.
        /// File-system loader failures reach the caller, while the SharePoint loaders log and
        /// continue.
        /// </summary>
        async Task GetMappings()
        {
            if (MigrationModule == MigrationModule.S2SmartMapping || MigrationModule == MigrationModule.S2SmartMappingForSite)
            {
                if (ColumnMappings == null)
                    await GetSavedColumnMappings();

                if (ContentTypeMapping == null)
                    await GetSavedContentTypeMappings();
            }
            else
            {
                if (ContentTypeMapping == null)
                    await GetDefalutFileSystemContentTypeMappings();

                if (FileSystemColumnMappings.Count == 0)
                    await GetSavedFileSystemColumnMappings();
            }
        }

        /// <summary>
        /// Tagged with ParentViewModelId. The destination's SharePoint version is taken from
        /// MigrationConfig.DestinationConnection.
        /// </summary>
        public ImportCopyOptionsMessage PrepareAndGetImportCopyOptionsMessage()
        {
            return new ImportCopyOptionsMessage
            {
                ReplaceWith = ReplaceWith,
                IsLimitto256 = IsLimitto256,
                CanAllowSpecialChars = CanAllowSpecialChars,
                CanExtractOfficeProperties = CanExtractOfficeProperties,
                ViewModelId = ParentViewModelId,
                SPVersion = MigrationConfig.DestinationConnection.SPVersion
            };
        }

        /// <summary>
        /// A snapshot of the dialog's current options. DropBox always gets TimeStamps.Others
        /// because its timestamp choice is hidden. The dates become strings through
        /// DateTime.ToString(), which uses the current culture.
        /// </summary>
        ContentMigrationTemplateMessage PrepareAndGetContentTemplateMessage()
        {
            if (MigrationModule == MigrationModule.DropBoxToO365)
            {
                FilterByRangeType = TimeStamps.Others;
            }
            var contentMigrationTemplateMessage = new ContentMigrationTemplateMessage
            {
                ViewModelId = ParentViewModelId,
                ContentTypeMapping = ContentTypeMapping,
                ColumnMappings = ColumnMappings,
                FileSystemColumnMappings = FileSystemColumnMappings,
                SilentModeActionBehaviour = SilentModeActionBehaviour,
                IsFilterByRangeEnabled = IsFilterByRangeEnabled,
                FilterByRangeType = FilterByRangeType,
                FilterRangeStartDate = FilterRangeStartDate.ToString(),
                FilterRangeEndDate = FilterRangeEndDate.ToString(),
                IsTurboEnabled = isTurboEnabled,
                IsUniquePermissions = IsUniquePermissions,
                IsCheckUnsavedData = this.IsCheckUnsavedData,
                IsLimitEnabled = IsLimitEnabled,
                IsDefaultUserOrGroupMappings = IsDefaultUserOrGrpMappings,
                CAMLQuery = cAMLQuery,
                AdvancedFilterType = AdvancedFilterType,
                CanIncludeMissingFolders = CanIncludeMissingFolders,
                CanPreserveVersionNumbers = CanPreserveVersionNumbers,
                CanConsiderSharingLinks = CanConsiderSharingLinks,
                CanConsiderExternalSharingLinks = CanConsiderExternalSharingLinks,
                CanMigrateShortcuts = this.CanMigrateShortcuts,

                //Box
                SharingLinkDefaultPassword = this.SharingLinkDefaultPwd,
                SelectedBoxGroupType = this.SelectedBoxGroupType
            };

            try
            {
                // Null or empty Versions counts as 0. Non-numeric or out-of-range text throws; the
                // catch logs it, resets the bound Versions to "0" and sends 0. Example: "3" gives
                // 3, while "abc" gives 0.
                contentMigrationTemplateMessage.Versions = Convert.ToInt32(string.IsNullOrEmpty(Versions) ? "0" : Versions);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
                Versions = "0";
                contentMigrationTemplateMessage.Versions = 0;
            }

            return contentMigrationTemplateMessage;
        }

        /// <summary>
        /// Source columns come from the Excel header when one was supplied. Otherwise they come
        /// from the mapping manager if FileSystemColumnMapping.json exists under AppData\Cyrenex,
        /// and from SKConstant.FileSystemDefaultColumns if it does not.
        /// </summary>
        private async Task GetDefaultFileSystemColumnMappings()
        {
            IsBusy = true;

            IFileSystemMappingManager fileSystemMappingManager = IoC.Get<IFileSystemMappingManager>();
            BindableCollection<string> sourceColumns;

            if (SourceColsByExcel == null)
            {
                string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyrenex");
                string fileSystemColumnMappingPath = Path.Combine(folderPath, "FileSystemColumnMapping.json");

                // Only the existence of the file is checked here. The column names themselves come
                // from the mapping manager.
                sourceColumns = File.Exists(fileSystemColumnMappingPath) ? new BindableCollection<string>(fileSystemMappingManager.GetAllColumns().Select(c => c.ColumnName).ToList()) : new BindableCollection<string>(SKConstant.FileSystemDefaultColumns);
            }
            else
            {
                sourceColumns = new BindableCollection<string>(SourceColsByExcel);
            }

            var targetColumns = await Task.Run(() => SPContentFactory(InputDataPackage.TargetConnection, InputDataPackage.TargetSiteUrl, MigrationBaseFactory).GetColumnMappingFields(InputDataPackage.TargetList.ID, false));

            // Target fields are wrapped for file-system use, so MappedColumns starts empty. They
            // are then matched by name against the chosen source columns.
            var destinationColumns = new BindableCollection<PropertiesColumnMapping>(targetColumns.Select<SKField, PropertiesColumnMapping>(i => CreatePropertyColumn(i, true)).ToList());

            GetFileSystemColumnMappings(sourceColumns.ToList(), destinationColumns.ToList());

            IsBusy = false;
        }

        #region ExportItems
        /// <summary>
        /// Writes the source items selected by the current range and permission options to an Excel
        /// workbook the user names. Cancelling the save dialog skips the query. A null table is
        /// logged and no file is created. Errors are logged and swallowed.
        /// </summary>
        public async Task ExportItems()
        {
            {
                try
                {
                    MigrationConfig.Logger.LogInfoMessage("ExportItems: Export Items started.");
                    IsBusy = true;



                    var saveFileDialog = new SaveFileDialog
                    {
                        FileName = InputDataPackage.SourceList.Name + " - SelectedItems",
                        DefaultExt = ".xlsx",
                        Filter = "Excel documents (.xlsx)|*.xlsx"
                    };
                    var result = saveFileDialog.ShowDialog();
                    if (result == true)
                    {
                        // Only the mappings, silent-mode behaviour, range filter and
                        // unique-permission options go into this message. Turbo, versions, CAML
                        // and the other options are left unset.
                        var contentMigrationTemplateMessage = new ContentMigrationTemplateMessage()
                        {
                            ViewModelId = ParentViewModelId,
                            ColumnMappings = ColumnMappings,
                            ContentTypeMapping = ContentTypeMapping,
                            SilentModeActionBehaviour = SilentModeActionBehaviour,
                            IsFilterByRangeEnabled = IsFilterByRangeEnabled,
                            FilterByRangeType = FilterByRangeType,
                            FilterRangeStartDate = FilterRangeStartDate.ToString(),
                            FilterRangeEndDate = FilterRangeEndDate.ToString(),
                            IsUniquePermissions = IsUniquePermissions
                        };
                        var dataTable = await SPContentFactory(InputDataPackage.SourceConnetion, InputDataPackage.SourceSiteUrl, MigrationBaseFactory).GetItemsBetweenRange(contentMigrationTemplateMessage, SrcListItemsId, InputDataPackage.SourceList, SrcFolderUrl, SrcListViewId);
                        if (dataTable != null)
                        {
                            // Disposing the document at the end of the using block saves it to the
                            // chosen path.
                            using (SpreadsheetDocument document = SpreadsheetDocument.Create(saveFileDialog.FileName, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
                            {
                                WorkbookPart workbookPart = document.AddWorkbookPart();
                                document.WorkbookPart.Workbook = new Workbook
                                {

                                    Sheets = new Sheets()
                                };

                                var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                                SheetData sheetData = new SheetData();
                                worksheetPart.Worksheet = new Worksheet(sheetData);
                                Sheets sheets = document.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                                // One sheet named "Item Between Range" is written: a header row of
                                // the table's column names, then one row per data row, with every
                                // value passed through ToString().
                                sheets.Append(ExcelHelper.CreateSheet(workbookPart.GetIdOfPart(worksheetPart), "Item Between Range", sheets));

                                Row row = new Row();
                                foreach (DataColumn column in dataTable.Columns)
                                {
                                    row.AppendChild(ExcelHelper.CreateCell(column.ColumnName));
                                }
                                sheetData.AppendChild(row);
                                foreach (DataRow dsrow in dataTable.Rows)
                                {
                                    Row rowDt = new Row();
                                    foreach (DataColumn column in dataTable.Columns)
                                    {
                                        // FSObjType is translated: "1" becomes Folder; anything
                                        // else becomes ListItem when the source node is a list
                                        // folder, and File otherwise.
                                        if (column.ColumnName == "FSObjType")
                                            if (dsrow[column.ColumnName].ToString().Equals("1"))
                                                rowDt.AppendChild(ExcelHelper.CreateCell("Folder"));
                                            else
                                                if (InputDataPackage.SourceList.NodeType == SharePointSiteObject.ListFolder)
                                                rowDt.AppendChild(ExcelHelper.CreateCell("ListItem"));
                                            else
                                                rowDt.AppendChild(ExcelHelper.CreateCell("File"));
                                        else
                                            rowDt.AppendChild(ExcelHelper.CreateCell(dsrow[column.ColumnName].ToString()));
                                    }
                                    sheetData.AppendChild(rowDt);
                                }
                            }
                        }
                        else
                        {
                            MigrationConfig.Logger.LogInfoMessage("Unable to fetch list with id" + InputDataPackage.SourceList.ID);
                        }

                    }
                    MigrationConfig.Logger.LogInfoMessage("ExportItems: Export Items completed.");
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    IsBusy = false;
                }
            }

        }
        #endregion
        #endregion Methods
    }
}
