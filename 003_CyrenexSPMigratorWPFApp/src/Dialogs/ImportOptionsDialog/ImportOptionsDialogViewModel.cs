/*
 * Backs the dialog that gathers options for importing rows from an Excel sheet into a SharePoint
 * list. PopulateSheets must run first: it reads the workbook's sheet names and the target list's
 * non-folder content types, then builds and initializes the field-mapping dialog that MapFields,
 * Import and script generation all use. Choosing a sheet loads its column names, which seed the
 * behaviour and attachment column pickers. Import and GeneratePoweShellScript both turn the
 * mapping dialog's destination columns into field mappings and pack every option into one
 * ImportExcelOptionsMessage. Failures are either logged or published as an ExceptionPublishMessage
 * addressed to the parent view model's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ConfirmOptionsDialog;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.ScheduledMigration;
using Cyrenex.SPMigrator.WPF.App.Messages;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.ImportOptionsDialog
{
    public class ImportOptionsDialogViewModel : DialogBase
    {
        /// <summary>
        /// Null until PopulateSheets finishes; MapFields, Import and the mapping preparation
        /// dereference it, so calling them earlier throws (caught and logged in those methods).
        /// </summary>
        private FileSystemPropertyMappingDialogViewModel fileSystemMappingDialog;
        public FileSystemPropertyMappingDialogViewModel FileSystemMappingDialog
        {
            get => fileSystemMappingDialog; set
            {
                fileSystemMappingDialog = value;
                NotifyOfPropertyChange(() => FileSystemMappingDialog);
            }
        }
        /// <summary>
        /// Source file path, target connection, site and list supplied by the caller; SheetName on
        /// it is overwritten whenever a sheet is pushed to the mapping dialog.
        /// </summary>
        private FileSystemMigrationInputPackage FileSystemInputPackage { get; set; }

        private BindableCollection<string> sheets;
        public BindableCollection<string> Sheets { get => sheets; set
            { 
                sheets = value; 
                NotifyOfPropertyChange(() => Sheets); 
            } 
        }

        /// <summary>
        /// Each pair holds a content type's display name as Key and its id as Value.
        /// </summary>
        private BindableCollection<KeyValuePair<string, string>> contentTypes;
        public BindableCollection<KeyValuePair<string, string>> ContentTypes
        {
            get => contentTypes; set
            {
                contentTypes = value;
                NotifyOfPropertyChange(() => ContentTypes);
            }
        }

        private KeyValuePair<string, string> selectedContentType;
        public KeyValuePair<string, string> SelectedContentType
        {
            get => selectedContentType; set
            {
                selectedContentType = value;
                NotifyOfPropertyChange(() => SelectedContentType);
            }
        }

        private string selectedSheet;
        public string SelectedSheet
        {
            get => selectedSheet;
            set
            {
                selectedSheet = value;
                NotifyOfPropertyChange(() => SelectedSheet);
                // Reloads the column list for every non-empty sheet; FillSheetColumns is async
                // void, so the setter returns before the columns arrive.
                if (!string.IsNullOrEmpty(value)) FillSheetColumns();
            }
        }

        private int? limit;
        public int? Limit
        {
            get => limit;
            set
            {
                limit = value;
                NotifyOfPropertyChange(() => limit);
            }
        }

        private bool canDelete;
        public bool CanDelete
        {
            get => canDelete;
            set
            {
                canDelete = value;
                // Ticking the box selects the "All" template, unticking goes back to the first
                // template ("Select"); both reset DeleteNRecords to 0 through the
                // SelectedDelTemplate setter. DeleteTemplates must already be filled, which the
                // constructor ensures.
                SelectedDelTemplate = value ? "All" : DeleteTemplates.First();
                NotifyOfPropertyChange(() => CanDelete);
            }
        }

        private bool deleteAllRecords;
        /// <summary>
        /// Not bound to the view; only SelectedDelTemplate changes it, and turning it on clears any
        /// custom count.
        /// </summary>
        private bool DeleteAllRecords
        {
            get => deleteAllRecords;
            set
            {
                deleteAllRecords = value;
                if (value) DeleteNRecords = 0;
            }
        }

        private int? deleteNRecords;
        public int? DeleteNRecords
        {
            get => deleteNRecords;
            set
            {
                deleteNRecords = value;
                NotifyOfPropertyChange(() => DeleteNRecords);
            }
        }

        private bool isCustomDelete;
        public bool IsCustomDelete
        {
            get => isCustomDelete;
            set
            {
                isCustomDelete = value;
                NotifyOfPropertyChange(() => IsCustomDelete);
            }
        }

        private string selectedDelTemplate;
        public string SelectedDelTemplate
        {
            get => selectedDelTemplate;
            set
            {
                // "All" sets DeleteAllRecords (and so a count of 0); "Custom" turns on
                // IsCustomDelete and keeps the typed count; "Select" clears the count. Any other
                // string leaves DeleteAllRecords and IsCustomDelete false.
                selectedDelTemplate = value;
                //Update DeleteAllRecords
                DeleteAllRecords = value == "All" ? true : false;
                //Update Custom button selection
                IsCustomDelete = value == "Custom" ? true : false;
                //If Select is selected make deleteNRecords 0
                if (value == "Select") DeleteNRecords = 0;

                NotifyOfPropertyChange(() => SelectedDelTemplate);
            }
        }

        private BindableCollection<string> deleteTemplates;
        public BindableCollection<string> DeleteTemplates
        {
            get => deleteTemplates; set
            {
                deleteTemplates = value;
                NotifyOfPropertyChange(() => DeleteTemplates);
            }
        }

        /// <summary>
        /// Fixed at construction from the caller's flag; nothing in this class changes it.
        /// </summary>
        public bool ShowTurboButton { get; }
        private bool isTurboEnabled;
        public bool IsTurboEnabled
        {
            get => isTurboEnabled; set
            {
                isTurboEnabled = value;
                // A trial license refuses turbo mode: the value is forced back to false and the
                // explanatory message is shown, so the bound control reads false after
                // notification.
                if (value && MigratorClientContext.Current.LicenseInfo.IsTrial)
                {
                    isTurboEnabled = false;
                    TurboModeMsgVisibility = Visibility.Visible;
                }
                NotifyOfPropertyChange(() => IsTurboEnabled);
            }
        }

        private Visibility turboModeMsgVisibility;
        public Visibility TurboModeMsgVisibility
        {
            get => turboModeMsgVisibility;
            set
            {
                turboModeMsgVisibility = value;
                NotifyOfPropertyChange(() => TurboModeMsgVisibility);
            }
        }

        private SilentModeActionBehaviour silentModeActionBehaviour;
        public SilentModeActionBehaviour SilentModeActionBehaviour
        {
            get => silentModeActionBehaviour; set
            {
                silentModeActionBehaviour = value;
                NotifyOfPropertyChange(() => SilentModeActionBehaviour);
            }
        }

        private BindableCollection<string> sourceColumns;
        public BindableCollection<string> SourceColumns
        {
            get => sourceColumns;
            set
            {
                sourceColumns = value;
                // Both column pickers default to the first column of the new sheet; an empty list
                // sets them to null, while a null list leaves the previous picks.
                if (value != null) AttachmentColumn = CheckColumn = value.FirstOrDefault();
                NotifyOfPropertyChange(() => SourceColumns);
            }
        }

        private string checkColumn;
        public string CheckColumn
        {
            get => checkColumn;
            set
            {
                checkColumn = value;
                NotifyOfPropertyChange(() => CheckColumn);
            }
        }

        private List<SKFieldMappingInfo> FileSystemColumnMappings { get; set; }

        /// <summary>
        /// Set once the user opens the mapping dialog; from then on Import and
        /// PrepareColumnMappingsAsync keep the user's mapping instead of repopulating it with
        /// defaults.
        /// </summary>
        private bool IsMapFieldsClicked { get; set; }

        private string attachmentColumn;
        public string AttachmentColumn
        {
            get => attachmentColumn;
            set
            {
                attachmentColumn = value;
                NotifyOfPropertyChange(() => AttachmentColumn);
            }
        }

        private bool canImportAttachments;
        public bool CanImportAttachments
        {
            get => canImportAttachments;
            set
            {
                canImportAttachments = value;
                NotifyOfPropertyChange(() => CanImportAttachments);
            }
        }

        private bool insertInOrder;
        public bool InsertInOrder
        {
            get => insertInOrder;
            set
            {
                insertInOrder = value;
                NotifyOfPropertyChange(() => InsertInOrder);
            }
        }

        private string buttonText;

        public string ButtonText
        {
            get => buttonText; set
            {
                buttonText = value;
                NotifyOfPropertyChange(() => ButtonText);
            }
        }

        private bool isScheduledMigration;
        public bool IsScheduledMigration
        {
            get => isScheduledMigration;
            set
            {
                isScheduledMigration = value;
                // Toggles the main button between "SCHEDULE" and "IMPORT".
                ButtonText = value ? "SCHEDULE" : "IMPORT";

                NotifyOfPropertyChange(() => IsScheduledMigration);
                //refresh jobgrid
                Task.Run(() => ScheduleJobConfiguration.GetScheduledItemsAsync());
            }
        }

        private ScheduleConfigurationViewModel scheduleJobConfiguration;
        public ScheduleConfigurationViewModel ScheduleJobConfiguration
        {
            get => scheduleJobConfiguration;
            set
            {
                scheduleJobConfiguration = value;
                NotifyOfPropertyChange(() => ScheduleJobConfiguration);
            }
        }

        private Visibility scheduledVisibility;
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
        /// inputPackage must carry the file path and target list details that PopulateSheets reads.
        /// The dialog subscribes itself to the event aggregator and gets a fresh ViewModelId, which
        /// later identifies it to the mapping dialog; exception messages go to parentViewModelId
        /// instead.
        /// </summary>
        public ImportOptionsDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Guid parentViewModelId, FileSystemMigrationInputPackage inputPackage, bool showTurboButton)
        {
            MigrationBaseFactory = migrationBaseFactory;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            ShowTurboButton = showTurboButton;
            EventAggregator = eventAggregator;
            EventAggregator.Subscribe(this);

            ViewModelId = Guid.NewGuid();
            ParentViewModelId = parentViewModelId;
            FileSystemInputPackage = inputPackage;
            // Templates are assigned before SelectedDelTemplate because both CanDelete and the
            // constructor read DeleteTemplates.First().
            DeleteTemplates = new BindableCollection<string> { "Select", "All", "Custom" };
            SelectedDelTemplate = DeleteTemplates.First();
            SilentModeActionBehaviour = new SilentModeActionBehaviour();
            TurboModeMsgVisibility = Visibility.Collapsed;
            // Narrows the inherited item-exists choices for this import: the two copy variants and
            // overwrite are removed and CopyMinorVersion is appended.
            ItemExistsCopyBehaviours.RemoveAll(beh => beh == ItemExistsCopyBehaviour.CopyForcefully || beh == ItemExistsCopyBehaviour.Copy ||
                                                      beh == ItemExistsCopyBehaviour.OverWrite);
            ItemExistsCopyBehaviours.Add(ItemExistsCopyBehaviour.CopyMinorVersion);
            // Created before anything can set IsScheduledMigration, whose setter calls into it.
            ScheduleJobConfiguration = new ScheduleConfigurationViewModel();
            ButtonText = "IMPORT";
        }

        public async Task PopulateSheets()
        {
            MigrationConfig.Logger.LogInfoMessage("PopulateSheets: Populating sheets started.");
            try
            {
                IsBusy = true;
                using (var excelManager = new NPOIExcelManager())
                {
                    // Sheet names come from the workbook at FilePath; the manager is disposed
                    // before the content type lookup starts.
                    var excelSheets = await excelManager.GetExcelSheetsAsync(FileSystemInputPackage.FilePath);
                    Sheets = new BindableCollection<string>(excelSheets);
                }
                // Keeps a sheet already chosen; otherwise the first sheet is picked, which also
                // starts loading its columns. An empty workbook leaves SelectedSheet null and no
                // columns load.
                if (string.IsNullOrEmpty(SelectedSheet)) SelectedSheet = Sheets.FirstOrDefault();

                // The SharePoint content type query runs on a pool thread so the UI stays
                // responsive while IsBusy is set.
                var listContentTypes = await Task.Run(() =>
                    SPContentFactory.Invoke(FileSystemInputPackage.TargetConnection, FileSystemInputPackage.TargetSiteUrl,
                                            MigrationBaseFactory)
                                    .GetListContentTypes(new Guid(FileSystemInputPackage.TargetList.ID), FileSystemInputPackage.TargetList.Name));
                var targetContentTypes = new List<KeyValuePair<string, string>>();
                foreach (var contentType in listContentTypes)
                {
                    // Folder content types are left out, since rows are imported as items; for
                    // example a list with Item, Folder and Task offers only Item and Task.
                    if (contentType.IsFolder) continue;
                    targetContentTypes.Add(new KeyValuePair<string, string>(contentType.Name, contentType.Id.Value));
                }
                ContentTypes = new BindableCollection<KeyValuePair<string, string>>(targetContentTypes);
                // With no non-folder content types this is the default pair with null Key and
                // Value.
                SelectedContentType = ContentTypes.FirstOrDefault();

                // The mapping dialog reads the sheet name from the shared input package, so it is
                // set before the dialog is built.
                FileSystemInputPackage.SheetName = SelectedSheet;
                FileSystemMappingDialog = new FileSystemPropertyMappingDialogViewModel(MigrationBaseFactory, EventAggregator,
                                                                                       FileSystemInputPackage, MigrationModule.Excel, SelectedContentType);
                await FileSystemMappingDialog.Initialize(ViewModelId);
                MigrationConfig.Logger.LogInfoMessage("PopulateSheets: Populating sheets completed.");
            }
            catch (Exception ex)
            {
                // The zip exception is recognised by its type name string, so no reference to that
                // library's types is needed; it gets a message about password protection or an
                // unsupported format.
                if ("ICSharpCode.SharpZipLib.Zip.ZipException" == ex.GetType().FullName)
                    ShowExceptionDialog(ex, "The file can't be accessed. This might happen if the file is protected with a password or is of unsupported format.");
                else ShowExceptionDialog(ex);
                MigrationConfig.Logger.LogException(ex);
            }
            finally { IsBusy = false; }
        }


        /// <summary>
        /// Sends the error to the parent view model, prefixing the default text to the exception
        /// message when no custom text is given, then closes this dialog, so any failure while
        /// reading the workbook ends the dialog.
        /// </summary>
        private void ShowExceptionDialog(Exception ex, string exceptionMsg = null)
        {
            EventAggregator.PublishOnUIThread(new ExceptionPublishMessage()
            {
                ViewModelId = ParentViewModelId,
                Exception = ex, ExceptionMsg = exceptionMsg ?? "Unable to read the selected Excel file. Error details: "
                                                              +
                                                              ex.Message
            });
            Close();
        }

        /// <summary>
        /// Started from the SelectedSheet setter and never awaited, so every exception is handled
        /// here; it uses ShowHideBusy rather than IsBusy.
        /// </summary>
        private async void FillSheetColumns()
        {
            try
            {
                ShowHideBusy(true);
                using (var excelManager = new NPOIExcelManager())
                {
                    var sheetColumns = await excelManager.GetExcelColumnsAsync(FileSystemInputPackage.FilePath, SelectedSheet);
                    // Replacing SourceColumns also resets CheckColumn and AttachmentColumn to the
                    // new sheet's first column.
                    SourceColumns = new BindableCollection<string>(sheetColumns);
                }
            }
            catch (Exception ex)
            {
                ShowExceptionDialog(ex);
                MigrationConfig.Logger.LogException(ex);
            }
            finally { ShowHideBusy(false); }
        }

        public async void MapFields()
        {
            try
            {
                IsBusy = true;
                // Without a sheet nothing happens, and IsMapFieldsClicked stays false so Import
                // still builds default mappings.
                if (!string.IsNullOrEmpty(SelectedSheet))
                {
                    IsMapFieldsClicked = true;
                    // The current sheet and content type are pushed to the mapping dialog each
                    // time, because the user can change them after PopulateSheets ran.
                    FileSystemMappingDialog.SelectedContentType = SelectedContentType;
                    FileSystemMappingDialog.FileSystemInputPackage.SheetName = SelectedSheet;
                    // A fresh completion source is prepared before each showing of the dialog.
                    FileSystemMappingDialog.InitializeTaskCompletionSource();
                    await FileSystemMappingDialog.PopulateData(false);
                    var dialogResult = await DialogManager.ShowModalPopup(FileSystemMappingDialog, this);
                }
            }
            catch (Exception e)
            {
                MigrationConfig.Logger.LogException(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async void Import()
        {
            try
            {
                // A scheduled time already passed shows the schedule box's overdue message instead.
                if (IsScheduledMigration && !ScheduleJobConfiguration.IsValidDate())
                    return;
                // Starts true and is cleared by any required destination column with no mapped
                // source field; the import still proceeds, carrying the flag in the message.
                var hasAllRequiredColsAreMapped = true;
                IsBusy = true;
                FileSystemColumnMappings = new List<SKFieldMappingInfo>();
                // If the user never opened the mapping dialog, the mappings are populated here for
                // the current sheet and content type before reading them.
                if (!IsMapFieldsClicked)
                {
                    FileSystemMappingDialog.SelectedContentType = SelectedContentType;
                    FileSystemMappingDialog.FileSystemInputPackage.SheetName = SelectedSheet;
                    await FileSystemMappingDialog.PopulateData(false);
                }
                // Only columns with at least one mapped field become mappings. Example:
                // destination columns Title (required, mapped to A), Owner (required, unmapped)
                // and Notes (optional, unmapped) give one mapping and hasAllRequiredColsAreMapped
                // = false.
                foreach (PropertiesColumnMapping column in FileSystemMappingDialog.DestinationColumns)
                {
                    if (column.MappedFields.Count > 0) FileSystemColumnMappings.Add(new SKFieldMappingInfo
                    {
                        DestField = column.SourceField,
                        MappedSourceFields = column.MappedFields
                    });

                    if (column.IsRequired && column.MappedFields.Count == 0) hasAllRequiredColsAreMapped = false;
                }
                var importExcelMessage = PrepareAndGetImportExcelOptionMessage(hasAllRequiredColsAreMapped);
                Proceed(importExcelMessage);
            }
            catch (Exception ex)
            {
                // Errors are logged and forwarded to the parent view model; unlike
                // ShowExceptionDialog this does not close the dialog.
                MigrationConfig.Logger.LogException(ex);
                EventAggregator.PublishOnUIThread(new ExceptionPublishMessage()
                {
                    ViewModelId = ParentViewModelId,
                    Exception = ex,
                    ExceptionMsg = ex.Message
                });
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Reads FileSystemColumnMappings as last built, so a mapping step must run first. Null
        /// Limit and DeleteNRecords become 0; without an argument the required-columns flag is
        /// false.
        /// </summary>
        private ImportExcelOptionsMessage PrepareAndGetImportExcelOptionMessage(bool hasAllRequiredColsAreMapped = false)
        {
            return new ImportExcelOptionsMessage
            {
                ViewModelId = ParentViewModelId,
                LowerLimit = Limit ?? 0,
                FileSystemColumnMappings = FileSystemColumnMappings,
                DeleteAllRecords = DeleteAllRecords,
                DeleteNRecords = DeleteNRecords ?? 0,
                Sheet = SelectedSheet,
                ContentType = SelectedContentType,
                IsTurboEnabled = IsTurboEnabled,
                SilentModeActionBehaviour = SilentModeActionBehaviour,
                BehaviourColumn = CheckColumn,
                CanImportAttachments = CanImportAttachments,
                AttachmentColumn = AttachmentColumn,
                HasAllRequiredColsAreMapped = hasAllRequiredColsAreMapped,
                IsInsertInOrder = InsertInOrder,
            };
        }

        /// <summary>
        /// Async void entry point that does not wait: the caller carries on before the mappings
        /// exist, and there is no try/catch here.
        /// </summary>
        public async void PrepareColumnMappings()
        {
            await PrepareColumnMappingsAsync();
        }

        /// <summary>
        /// Same mapping build as Import, without the required-column check, IsBusy or error
        /// handling; exceptions reach the awaiting caller.
        /// </summary>
        private async Task PrepareColumnMappingsAsync()
        {
            FileSystemColumnMappings = new List<SKFieldMappingInfo>();
            if (!IsMapFieldsClicked)
            {
                FileSystemMappingDialog.SelectedContentType = SelectedContentType;
                FileSystemMappingDialog.FileSystemInputPackage.SheetName = SelectedSheet;
                await FileSystemMappingDialog.PopulateData(false);
            }
            foreach (PropertiesColumnMapping column in FileSystemMappingDialog.DestinationColumns)
            {
                if (column.MappedFields.Count > 0) FileSystemColumnMappings.Add(new SKFieldMappingInfo
                {
                    DestField = column.SourceField,
                    MappedSourceFields = column.MappedFields
                });
            }
        }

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
                // Browser authentication is flagged to the confirmation dialog.
                confirmOptionsDialog.IsBrowserAuth = MigrationConfig.DestinationConnection.AuthenticationType == AuthenticationType.Browser;
                var confirmOptionsDialogResult = await DialogManager.ShowModalPopup(confirmOptionsDialog, this);
                // The script is produced only if the user confirms; cancelling just clears IsBusy.
                if (confirmOptionsDialogResult.Result == MetroDialogManager.MetroDialogResult.Ok)
                {
                    var powerShellScriptGenerationDialog =
                        new PowerShellScriptGenerationDialogViewModel(MigrationBaseFactory);
                    // Mappings are rebuilt so the options message below carries the current ones.
                    await PrepareColumnMappingsAsync();
                    using (var scriptGenerator = MigrationBaseFactory.GetInstance<ISKScriptGenerator>())
                    {
                        // Generation runs on a pool thread; IsChecked is the user's answer to
                        // "Include password in script", and the message uses the default
                        // required-columns flag of false.
                        powerShellScriptGenerationDialog.Script = await Task.Run(() =>
                                                                                     scriptGenerator.GenerateExcelImportScript
                                                                                     (FileSystemInputPackage.FilePath, FileSystemInputPackage.TargetList,
                                                                                      PrepareAndGetImportExcelOptionMessage(), confirmOptionsDialog.IsChecked));
                    }
                    // The generated script is shown in its own modal dialog; any error along the
                    // way is only logged.
                    await DialogManager.ShowModalPopup(powerShellScriptGenerationDialog, this);
                }
            }
            catch (Exception ex) { MigrationConfig.Logger.LogException(ex); }
            finally { IsBusy = false; }
        }
    }
}
