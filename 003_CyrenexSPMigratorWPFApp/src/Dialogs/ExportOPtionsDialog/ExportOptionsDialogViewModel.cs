using Caliburn.Micro;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ConfirmOptionsDialog;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.ExportOPtionsDialog
{
    /// <summary>
    /// The options of an export of SharePoint sites, lists or items to the file system. The export
    /// screen reads the options from this dialog once it answers Ok (Export), and runs the export
    /// at once or schedules it (IsScheduledMigration).
    /// </summary>
    public class ExportOptionsDialogViewModel : DialogBase
    {
        private readonly ISPDataProvider _srcContentFactory;

        public ExportOptionsDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, ISPDataProvider srcContentFactory,
            bool isSelectedWebsOnly, bool isSelectedAnyLibrary, bool canShowAdvanceOptions, List<Resource> selectedResources, bool isItemsSelected)
            : base(eventAggregator, migrationBaseFactory)
        {
            _srcContentFactory = srcContentFactory;
            Resources = selectedResources ?? new List<Resource>();
            IsItemsSelected = isItemsSelected;
            // A web brings its lists and libraries (and, when only webs are picked, its sub-webs);
            // a library's files keep their metadata by default.
            CanMigrateLists = true;
            CanMigrateLibraries = true;
            CanMigrateSubWebs = isSelectedWebsOnly;
            IsSelectedAnyLibrary = isSelectedAnyLibrary;
            IsPreserveMetaData = true;
            CanIncludeMissingFolders = true;
            IsLimit256 = true;
            Versions = "0";
            ReplaceWith = "_";
            SilentModeActionBehaviour = new SilentModeActionBehaviour();
            // The date range and CAML filters apply to whole lists, not to items picked one by one.
            CanShowAdvanceOptions = canShowAdvanceOptions && !isItemsSelected;
            FilterRangeStartDate = DateTime.Now;
            FilterRangeEndDate = DateTime.Now;
            ScheduleJobConfiguration = new ScheduleConfigurationViewModel();
            ButtonText = "EXPORT";
        }

        #region Options the export screen reads

        public List<Resource> Resources { get; set; }
        public string Destpath { get; set; }
        public string SrcFolderUrl { get; set; }
        public List<string> SrcListItemsId { get; set; }
        public bool IsItemsSelected { get; }
        public bool IsSelectedAnyLibrary { get; }

        public bool CanMigrateLists { get; set; }
        public bool CanMigrateLibraries { get; set; }
        public bool CanMigrateSubWebs { get; set; }
        public bool CanAllowFlattenHierarchy { get; set; }
        public bool IsPreserveMetaData { get; set; }
        public bool IsPreserveVersionHistory { get; set; }
        public bool IsLimitEnabled { get; set; }
        public string Versions { get; set; }
        public string ReplaceWith { get; set; }
        public SilentModeActionBehaviour SilentModeActionBehaviour { get; set; }
        public bool CanIncludeMissingFolders { get; set; }
        public bool CanExportChunkWise { get; set; }
        /// <summary>Paths longer than the file system allows go under LimitExceededPath instead.</summary>
        public bool IsLimit256 { get; set; }
        public string LimitExceededPath { get; set; }
        /// <summary>The folder the exported items' metadata workbook is written to.</summary>
        public string SelectedFilePath { get; set; }

        public bool CanShowAdvanceOptions { get; set; }
        private bool showAdvanceOptions;
        public bool ShowAdvanceOptions
        {
            get => showAdvanceOptions;
            set { showAdvanceOptions = value; NotifyOfPropertyChange(() => ShowAdvanceOptions); }
        }

        public AdvancedFilterType AdvancedFilterType { get; set; }
        public bool IsFilterByRangeEnabled { get; set; }
        public TimeStamps FilterByRangeType { get; set; }
        public DateTime FilterRangeStartDate { get; set; }
        public DateTime FilterRangeEndDate { get; set; }
        public string CAMLQuery { get; set; }

        /// <summary>The incremental (date range) filter: picking it turns the CAML filter off.</summary>
        public bool IncrementalLoad
        {
            get => ShowAdvanceOptions && AdvancedFilterType == AdvancedFilterType.OldVersionMode;
            set
            {
                if (value)
                {
                    ShowAdvanceOptions = true;
                    AdvancedFilterType = AdvancedFilterType.OldVersionMode;
                    IsFilterByRangeEnabled = true;
                }
                NotifyOfPropertyChange(() => IncrementalLoad);
                NotifyOfPropertyChange(() => IsCAMLQuerySelected);
            }
        }

        /// <summary>The CAML query filter: picking it turns the date range off.</summary>
        public bool IsCAMLQuerySelected
        {
            get => ShowAdvanceOptions && AdvancedFilterType == AdvancedFilterType.CAMLQuery;
            set
            {
                if (value)
                {
                    ShowAdvanceOptions = true;
                    AdvancedFilterType = AdvancedFilterType.CAMLQuery;
                    IsFilterByRangeEnabled = false;
                }
                NotifyOfPropertyChange(() => IsCAMLQuerySelected);
                NotifyOfPropertyChange(() => IncrementalLoad);
            }
        }

        private ScheduleConfigurationViewModel scheduleJobConfiguration;
        public ScheduleConfigurationViewModel ScheduleJobConfiguration
        {
            get => scheduleJobConfiguration;
            set { scheduleJobConfiguration = value; NotifyOfPropertyChange(() => ScheduleJobConfiguration); }
        }

        private bool isScheduledMigration;
        public bool IsScheduledMigration
        {
            get => isScheduledMigration;
            set
            {
                isScheduledMigration = value;
                ButtonText = value ? "SCHEDULE" : "EXPORT";
                NotifyOfPropertyChange(() => IsScheduledMigration);
                // The job grid is refreshed whichever way the switch goes.
                Task.Run(() => ScheduleJobConfiguration?.GetScheduledItemsAsync());
            }
        }

        private string buttonText;
        public string ButtonText
        {
            get => buttonText;
            set { buttonText = value; NotifyOfPropertyChange(() => ButtonText); }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get => errorMessage;
            set { errorMessage = value; NotifyOfPropertyChange(() => ErrorMessage); }
        }

        #endregion

        /// <summary>Picks the folder the items' metadata workbook is written to (the export writes the list's workbook into it).</summary>
        public void BrowseMetadataFile()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = SelectedFilePath ?? Destpath ?? string.Empty })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SelectedFilePath = dialog.SelectedPath;
                    NotifyOfPropertyChange(() => SelectedFilePath);
                }
            }
        }

        /// <summary>
        /// Ok: the options are checked (a version limit is a whole number of at least 0, a CAML filter
        /// has a query, a schedule has a name and a time not yet passed) and the dialog answers; the first problem found is
        /// shown instead.
        /// </summary>
        public void Export()
        {
            ErrorMessage = Validate();
            if (ErrorMessage != null)
                return;
            if (!IsLimitEnabled)
                Versions = "0";
            Proceed(this);
        }

        /// <summary>The first problem of the options; null when there is none.</summary>
        public string Validate()
        {
            if (IsLimitEnabled && (!int.TryParse(Versions, out var versions) || versions < 0))
                return "Enter the number of versions to export.";
            if (ShowAdvanceOptions && AdvancedFilterType == AdvancedFilterType.CAMLQuery && string.IsNullOrWhiteSpace(CAMLQuery))
                return "Enter the CAML query the items are filtered with.";
            if (ShowAdvanceOptions && AdvancedFilterType == AdvancedFilterType.OldVersionMode && FilterRangeStartDate > FilterRangeEndDate)
                return "The start of the date range is after its end.";
            if (IsScheduledMigration && string.IsNullOrWhiteSpace(ScheduleJobConfiguration?.ScheduleName))
                return "Enter a name for the scheduled job.";
            if (IsScheduledMigration && ScheduleJobConfiguration?.IsValidDate() == false)
                return "The scheduled time has passed. Choose a later date.";
            return null;
        }

        /// <summary>The options as the export runs with them (the destination folder is the screen's).</summary>
        public SKModels.Migration.ExportOptions GetExportOptions()
        {
            return new SKModels.Migration.ExportOptions
            {
                Target = Destpath,
                CanMigrateLists = CanMigrateLists,
                CanMigrateLibraries = CanMigrateLibraries,
                CanMigrateSubWebs = CanMigrateSubWebs,
                CanAllowFlattenHierarchy = CanAllowFlattenHierarchy,
                IsPreserveMetaData = IsPreserveMetaData,
                IsPreserveVersionHistory = IsPreserveVersionHistory,
                Versions = Versions,
                IsLimitEnabled = IsLimitEnabled,
                ReplaceWith = ReplaceWith,
                SilentModeActionBehaviour = SilentModeActionBehaviour,
                CanIncludeMissingFolders = CanIncludeMissingFolders,
                AdvancedFilterType = AdvancedFilterType,
                IsFilterByRangeEnabled = IsFilterByRangeEnabled,
                FilterByRangeType = FilterByRangeType,
                FilterRangeStartDate = FilterRangeStartDate,
                FilterRangeEndDate = FilterRangeEndDate,
                CAMLQuery = CAMLQuery,
                IsContent = IsItemsSelected,
                MetaDataFilePath = SelectedFilePath,
                IsLimit256 = IsLimit256,
                LimitExceededPath = LimitExceededPath,
                CanExportChunkwise = CanExportChunkWise
            };
        }

        /// <summary>PowerShell mode: the script that runs this export, shown in the script dialog.</summary>
        public async void GeneratePoweShellScript()
        {
            try
            {
                IsBusy = true;
                var confirmOptionsDialog = new ConfirmOptionsDialogViewModel
                {
                    Message = "Include password in script",
                    ShowInfoIcon = true,
                    InfoMsg = "The credentials of the logged in user will be included in the generated script in an Encrypted format to skip manually providing the credentials again at the script execution time."
                };
                confirmOptionsDialog.IsBrowserAuth = MigrationConfig.SourceConnection?.AuthenticationType == AuthenticationType.Browser;
                var confirmResult = await DialogManager.ShowModalPopup(confirmOptionsDialog, this);
                if (confirmResult.Result != MetroDialogManager.MetroDialogResult.Ok)
                    return;
                var scriptDialog = new PowerShellScriptGenerationDialogViewModel(MigrationBaseFactory);
                using (var scriptGenerator = MigrationBaseFactory.GetInstance<ISKScriptGenerator>())
                {
                    var options = GetExportOptions();
                    scriptDialog.Script = await Task.Run(() => scriptGenerator.GenerateExportScript(Resources, SrcListItemsId, SrcFolderUrl, options, confirmOptionsDialog.IsChecked));
                }
                await DialogManager.ShowModalPopup(scriptDialog, this);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex);
                EventAggregator?.PublishOnUIThread(new ExceptionPublishMessage { ViewModelId = ParentViewModelId, Exception = ex, ExceptionMsg = ex.Message });
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
