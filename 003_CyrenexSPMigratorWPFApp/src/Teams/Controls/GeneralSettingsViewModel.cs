/*
 * Backs a general-settings panel for SharePoint migration: it fills a ListCopyOption with defaults
 * and loads the destination's accessible parent web URLs, shapes a callout balloon from a
 * requested size, exports the selected source lists' items to an .xlsx workbook, and opens a modal
 * CAML query builder. SourceObjects, set from the left navigation selection, is read by both the
 * export and the query builder. Each bindable property raises a change notification on set so the
 * view refreshes. The long-running reads run through Task.Run, so the UI thread stays responsive
 * while they are awaited.
 */
using Caliburn.Micro;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.CAMLQueryBuilder;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Shapes;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls
{
    public class GeneralSettingsViewModel : BaseWidgetScreen
    {
        /// <summary>
        /// Last query kept for the query builder; when it is set, ShowQueryBuilder seeds the dialog
        /// with its fields, filters and order-bys.
        /// </summary>
        public CAMLQueryBuilder.Models.Query query { get; set; }
        public IMetroDialogManager DialogManager { get; set; }
        private SKModels.ListCopyOption listCopyOptions;
        /// <summary>
        /// It holds the source resources which is selected in the left nav panel
        /// </summary>
        public List<Resource> SourceObjects { get; set; }
        private List<string> parentWebUrls;
        private string targetUrl;

        /// <summary>
        /// The callout fields below are written only by MouseOverCallOut and read by the view
        /// through their matching properties.
        /// </summary>
        private Path callOutPathData;
        private int callOutHeight;
        private int callOutWidth;
        private int callOutTxtblckWidth;
        private int calOutVerticalOffset;
        private string callOutText;

        /// <summary>
        /// It has the property of list copy options, this property holds general setting option from UI.
        /// </summary>
        public SKModels.ListCopyOption ListCopyOptions
        {
            get
            {
                return listCopyOptions;
            }
            set
            {
                listCopyOptions = value;
                NotifyOfPropertyChange(() => ListCopyOptions);
            }
        }

        /// <summary>
        /// It holds parent web urls.
        /// </summary>
        public List<string> ParentWebUrls
        {
            get
            {
                return parentWebUrls;
            }
            set
            {
                parentWebUrls = value;
                NotifyOfPropertyChange(() => ParentWebUrls);
            }
        }

        /// <summary>
        /// It holds target url value of selected element in the left panel.
        /// </summary>
        public string TargetUrl
        {
            get
            {
                return targetUrl;
            }
            set
            {
                targetUrl = value;
                // Uses a string name rather than a lambda, so the string must be kept equal to the
                // property name if the property is renamed.
                NotifyOfPropertyChange("TargetUrl");
            }
        }

        /// <summary>
        /// It hold the call out path data.
        /// </summary>
        public Path CallOutPathData
        {
            get
            {
                return callOutPathData;
            }
            set
            {
                callOutPathData = value;
                NotifyOfPropertyChange(() => CallOutPathData);
            }
        }
        /// <summary>
        /// It hold the call out height.
        /// </summary>
        public int CallOutHeight
        {
            get
            {
                return callOutHeight;
            }
            set
            {
                callOutHeight = value;
                NotifyOfPropertyChange(() => CallOutHeight);
            }
        }
        /// <summary>
        /// It hold the call out width.
        /// </summary>
        public int CallOutWidth
        {
            get
            {
                return callOutWidth;
            }
            set
            {
                callOutWidth = value;
                NotifyOfPropertyChange(() => CallOutWidth);
            }
        }
        /// <summary>
        /// It hold the call out text width.
        /// </summary>
        public int CallOutTxtblckWidth
        {
            get
            {
                return callOutTxtblckWidth;
            }
            set
            {
                callOutTxtblckWidth = value;
                NotifyOfPropertyChange(() => CallOutTxtblckWidth);
            }
        }
        /// <summary>
        /// It hold the call out vertical offset.
        /// </summary>
        public int CalOutVerticalOffset
        {
            get
            {
                return calOutVerticalOffset;
            }
            set
            {
                calOutVerticalOffset = value;
                NotifyOfPropertyChange(() => CalOutVerticalOffset);
            }
        }
        /// <summary>
        /// It hold the call out text.
        /// </summary>
        public string CallOutText
        {
            get
            {
                return callOutText;
            }
            set
            {
                callOutText = value;
                NotifyOfPropertyChange(() => CallOutText);
            }
        }

        #region Constructor
        /// <summary>
        /// It is a constructor for general setting class.
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="migrationBaseFactory"></param>
        /// <param name="parentVMId"></param>
        public GeneralSettingsViewModel(IEventAggregator eventAggregator,
                                        IMigrationBaseFactory migrationBaseFactory,
            Guid parentVMId) : base(eventAggregator, migrationBaseFactory, parentVMId)
        {
            MigrationBaseFactory = migrationBaseFactory;
        }
        #endregion
        /// <summary>
        /// Data provider that ExportItems uses to read list items for the selected sources.
        /// </summary>
        private ISPDataProvider SKContent { get; set; }


        #region Methods
        /// <summary>
        /// It will prepare the general settings
        /// </summary>
        public async Task PrepareGeneralSettings(string destUrl)
        {
            // Starts from fixed defaults: copy content, permissions, views, forms, columns,
            // features, navigation, subsites and web parts; no workflows, version limit or
            // single-list mode; and a date filter range that starts and ends at the current time.
            ListCopyOptions = new SKModels.ListCopyOption()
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
                DependencyCopyLocation = DependencyCopyLocation.Custom,
                WebDependencyLocation = DependencyWebCopyLocation.TargetWebSite,
                CustomLocationUrl = string.Empty,
                FilterRangeStartDate = DateTime.Now,
                FilterRangeEndDate = DateTime.Now,
                CanIncludeMissingFolders = true,
                CanPreserveVersionNumbers = true,

            };

            // Replaces the empty default with the destination site's path from SKHelper; when the
            // destination URL is null or empty, the custom location stays empty.
            ListCopyOptions.CustomLocationUrl = !string.IsNullOrEmpty(MigrationBaseFactory.MigrationConfig.DestinationConnection.SiteUrl) ? SKHelper.GetAbsoultePathFromUrl(MigrationBaseFactory.MigrationConfig.DestinationConnection.SiteUrl, DecodeType.UTF16) : string.Empty;
            // Clears the list before the await so the view shows no stale parent webs while the
            // new ones load.
            ParentWebUrls = new List<string>();

            // Builds a provider for the destination connection and reads its accessible parent
            // webs on a worker thread; the assignment after the await runs back on the caller's
            // context.
            List<string> webUrls = await Task.Run(() => SPContentFactory(MigrationBaseFactory.MigrationConfig.DestinationConnection, MigrationBaseFactory.MigrationConfig.DestinationConnection.SiteUrl, MigrationBaseFactory).GetAccessibleParentWebs());
            ParentWebUrls = webUrls;
        }

        /// <summary>
        /// Sizes a callout box with a downward pointer under the text block. With width 200 and
        /// height 100: text width 180, remainDiff 80, vertical offset 110, boxBottom 95, giving M
        /// 80,95 L90,105 L100,95 L180,95 L180,0 L0,0 L0,95 L80,95, a 180 by 95 box whose bottom
        /// edge dips to a point at 90,105.
        /// </summary>
        public void MouseOverCallOut(int width, int height, string callOutText)
        {
            CallOutPathData = new Path();
            CallOutText = callOutText;
            // The twelve arguments below fill {0} to {11} in order; the path starts at the
            // pointer's left base, traces the pointer, then the right, top and left edges, and
            // closes at the start.
            string callOutPathFormat = "M {0},{1} L{2},{3} L{4},{5} L{6},{7} L{8},0 L0,0 L0,{9} L{10},{11}";
            CallOutWidth = width;
            CallOutHeight = height;
            CallOutTxtblckWidth = width - 20;
            // Integer division, so an odd text width rounds down; for width 201 the text width is
            // 181 and remainDiff is 80.
            var remainDiff = (CallOutTxtblckWidth / 2) - 10;
            CalOutVerticalOffset = remainDiff + 30;
            var boxBottom = height - 5;
            CallOutPathData.Data = System.Windows.Media.Geometry.Parse(string.Format(callOutPathFormat, remainDiff, boxBottom,
                remainDiff + 10, boxBottom + 10,
                remainDiff + 20, boxBottom,
                CallOutTxtblckWidth, boxBottom,
                CallOutTxtblckWidth, boxBottom,
                remainDiff, boxBottom));
        }

        /// <summary>
        /// It will export the selected left nav items to excel
        /// </summary>
        public async void ExportItems()
        {
            // Because the method is async void, failures must be handled here: any exception is
            // logged, and IsBusy is cleared in finally whether the export succeeded, failed or was
            // cancelled.
            try
            {
                MigrationConfig.Logger.LogInfoMessage($"ExportItems: Export items started.");
                IsBusy = true;
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    FileName = "Export - SelectedItems",
                    DefaultExt = ".xlsx", // Default file extension
                    Filter = "Excel documents (.xlsx)|*.xlsx"
                };
                var result = saveFileDialog.ShowDialog();
                // ShowDialog returns a nullable bool, so comparing with true treats both cancel
                // and null as no export.
                if (result == true)
                {
                    var icheck = new IncreamentalCheck();
                    // Reads the items for every selected source off the UI thread; each returned
                    // pair becomes one worksheet, identified by its Key and filled from its
                    // DataTable.
                    List<SKKeyValuePair<string, DataTable>> dataTable = await Task.Run(() => SKContent.GetListItemsBetweenRange(icheck, this.SourceObjects));
                    // Disposing the SpreadsheetDocument at the end of the using block saves and
                    // closes the file; Create replaces any existing file of that name.
                    using (var fs = SpreadsheetDocument.Create(saveFileDialog.FileName, SpreadsheetDocumentType.Workbook))
                    {
                        var workbookpart = fs.AddWorkbookPart();
                        // The Sheets element must exist before the loop, because each worksheet is
                        // registered in it through GetFirstChild<Sheets>.
                        fs.WorkbookPart.Workbook = new Workbook
                        {
                            Sheets = new Sheets()
                        };
                        foreach (var item in dataTable)
                        {
                            WorksheetPart worksheetPart = workbookpart.AddNewPart<WorksheetPart>();
                            var sheetData = new SheetData();
                            worksheetPart.Worksheet = new Worksheet(sheetData);
                            Sheets sheets = fs.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                            // Links the new worksheet part to the workbook by its relationship id,
                            // passing the pair's key and the current sheets to the helper that
                            // builds the sheet entry.
                            sheets.Append(Helper.ExcelHelper.CreateSheet(workbookpart.GetIdOfPart(worksheetPart), item.Key, sheets));
                            // The first row of each sheet holds the DataTable column names as
                            // headers.
                            Row row = new Row();
                            foreach (DataColumn col in item.Value.Columns)
                            {
                                row.AppendChild(Helper.ExcelHelper.CreateCell(col.ColumnName));
                            }

                            sheetData.AppendChild(row);

                            foreach (DataRow dsrow in item.Value.Rows)
                            {
                                Row newRow = new Row();
                                foreach (DataColumn col in item.Value.Columns)
                                {
                                    // FSObjType is written as a label: exactly "1; " gives Folder,
                                    // and any other value, including an empty one, gives File.
                                    if (col.ColumnName == "FSObjType")
                                    {
                                        newRow.AppendChild(dsrow[col.ColumnName].ToString().Equals("1; ") ? Helper.ExcelHelper.CreateCell("Folder") : Helper.ExcelHelper.CreateCell("File"));
                                    }
                                    else
                                        newRow.AppendChild(Helper.ExcelHelper.CreateCell(dsrow[col.ColumnName].ToString()));
                                }
                                sheetData.AppendChild(newRow);
                            }
                        }
                    }
                }
                MigrationConfig.Logger.LogInfoMessage($"ExportItems: Export items started.");
            }
            catch (Exception ex)
            {
                // The exception is logged with an empty message and not rethrown, since an async
                // void method has no caller to observe it.
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// It shows the query builder
        /// </summary>
        public async void ShowQueryBuilder()
        {
            // A null SourceObjects, or any failure while building or showing the dialog, lands in
            // the catch and is only logged.
            try
            {
                // Uses the first selected source as both source and target list; with no selection
                // this is null and is passed on as is.
                var selectedList = this.SourceObjects.FirstOrDefault();
                ContentMigrationInputPackage inputPackage = new ContentMigrationInputPackage()
                {
                    SourceConnetion = MigrationConfig.SourceConnection,
                    TargetConnection = MigrationConfig.DestinationConnection,
                    SourceList = selectedList,
                    TargetList = selectedList
                };

                var qbvm = new QueryBuilderViewModel(MigrationBaseFactory, inputPackage, EventAggregator);
                // The source view id is passed only when exactly one source is selected; with
                // several, the builder gets null.
                qbvm.CAMLQueryView.SrcListViewId = SourceObjects.Count == 1 ? SourceObjects.FirstOrDefault().ID : null;
                // Initialize and GetDefaultView are awaited in this order before a saved query is
                // applied on top of what they load.
                await qbvm.CAMLQueryView.Initialize();
                await qbvm.CAMLQueryView.GetDefaultView();
                if (query != null)
                {
                    // Field lists are copied into new collections holding the same field objects,
                    // while filters and order-bys go through the dialog's clone methods rather
                    // than being shared directly.
                    qbvm.CAMLQueryView.Query.SelectedFields = new BindableCollection<SKModels.SharePoint.SKField>(query.SelectedFields);
                    qbvm.CAMLQueryView.Query.AllFields = new BindableCollection<SKModels.SharePoint.SKField>(query.AllFields);
                    qbvm.CAMLQueryView.Query.Filters = new BindableCollection<CAMLQueryBuilder.Models.Filter>(query.Filters.Select(c => qbvm.CAMLQueryView.CloneFilters(c)));
                    qbvm.CAMLQueryView.Query.OrderBys = new BindableCollection<CAMLQueryBuilder.Models.OrderBy>(query.OrderBys.Select(c => qbvm.CAMLQueryView.CloneOrderBys(c)));
                    // Query options start fresh rather than being taken from the saved query.
                    qbvm.CAMLQueryView.Query.QueryOptions = new CAMLQueryBuilder.Models.QueryOptions();
                }

                var dialogResult = await DialogManager.ShowModalPopup(qbvm, this);
                // Waits for the modal dialog to close; any result other than Ok clears the
                // dialog's query.
                if (dialogResult.Result == MetroDialogResult.Ok)
                {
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
        }

        #endregion
    }
}
