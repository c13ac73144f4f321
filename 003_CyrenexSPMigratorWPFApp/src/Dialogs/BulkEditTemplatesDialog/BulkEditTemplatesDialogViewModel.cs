/*
 * Turns a list view's columns into editable rows and packs them into an SKBulkUpdateTemplate
 * together with the chosen sheet and list. Ok sends that template back through Proceed. Fields
 * stays empty until ViewDetail is assigned, so an Ok before then gives a template with no column
 * mappings. The action picks the title and travels with the template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Mapping;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.WPF.App.Dialogs.MetadataFieldMappingDialog;

namespace Cyrenex.SPMigrator.WPF.App.Dialogs.BulkEditTemplatesDialog
{
    /// <summary>
    /// The bulk edit screen's dialog: the columns of the list's view with the value to set (update), the
    /// columns to write (export) or the sheet whose columns to read (import); Proceed answers a BulkEditTemplateMessage.
    /// </summary>
    public class BulkEditTemplatesDialogViewModel : DialogBase
    {
        private SKListViewDetail viewDetail;

        /// <summary>
        /// The base constructor keeps the aggregator and factory; a null sheet list becomes an
        /// empty one.
        /// </summary>
        public BulkEditTemplatesDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, MigrationModule migrationModule,
            ContentMigrationInputPackage inputPackage, string siteUrl, Guid parentViewModelId, Resource currentList, BulkEditMetadataAction action,
            string filePath = null, List<string> sheets = null, IExcelManager excelManager = null)
            : base(eventAggregator, migrationBaseFactory)
        {
            ParentViewModelId = parentViewModelId;
            CurrentList = currentList;
            Action = action;
            Sheets = sheets ?? new List<string>();
            // The first sheet is preselected; with no sheets SelectedSheet is null and is sent as
            // null in the template.
            SelectedSheet = Sheets.FirstOrDefault();
            // Import and Export get their own titles; every other action, such as an update, shows
            // the bulk edit title.
            PopupTitle = action == BulkEditMetadataAction.Import ? "Import metadata" : action == BulkEditMetadataAction.Export ? "Export metadata" : "Bulk edit metadata";
            Fields = new BindableCollection<MetaDataPropertiesColumnMapping>();
        }

        public Resource CurrentList { get; }
        public BulkEditMetadataAction Action { get; }
        public List<string> Sheets { get; }
        public string SelectedSheet { get; set; }
        public List<string> SrcListItemsId { get; set; }
        public string SrcFolderUrl { get; set; }
        public string SrcListViewId { get; set; }

        /// <summary>The list view's columns become the dialog's rows (ID aside).</summary>
        public SKListViewDetail ViewDetail
        {
            get => viewDetail;
            set
            {
                viewDetail = value;
                // Rows are rebuilt from scratch on every assignment, so values typed for a
                // previous view are lost; assigning null leaves no rows.
                Fields.Clear();
                // The ID column is skipped in any letter case, so view fields Title, id and Status
                // give two rows. Each name serves as both display and internal name, and each row
                // starts typed as Text with no value.
                foreach (var column in (value?.ViewFields ?? new List<string>()).Where(f => !string.Equals(f, "ID", StringComparison.OrdinalIgnoreCase)))
                    Fields.Add(new MetaDataPropertiesColumnMapping { Name = column, InternalName = column, Type = "Text" });
                NotifyOfPropertyChange(() => ViewDetail);
            }
        }

        public BindableCollection<MetaDataPropertiesColumnMapping> Fields { get; }

        public void Ok()
        {
            // The template holds one content-type entry named after the list, with one mapping per
            // row; an empty or null value is sent as null rather than as an empty string.
            var template = new SKBulkUpdateTemplate
            {
                ListId = CurrentList?.ID,
                SheetName = SelectedSheet,
                ContentTypeAndItsFields = new List<SKContentTypeAndItsFields>
                {
                    new SKContentTypeAndItsFields
                    {
                        Name = CurrentList?.Name,
                        BulkMedataColumnMappings = Fields.Select(f => new BulkMedataColumnMappings { Name = f.Name, InternalName = f.InternalName, Type = f.Type, Value = string.IsNullOrEmpty(f.Value) ? null : f.Value }).ToList()
                    }
                }
            };
            // The chosen action is sent with the template, so the receiver can tell an update from
            // an import or an export.
            Proceed(new BulkEditTemplateMessage { SKBulkEditTemplate = template, BulkEditMetadataAction = Action });
        }
    }
}
