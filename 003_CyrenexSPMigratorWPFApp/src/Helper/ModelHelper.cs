/*
 * Builds the view models the WPF screens bind to: chart pie segments and legends, brushes parsed
 * from color strings, filter-category lists over the warning and error enums, the default column
 * sets for the two inventory data grids, percentage labels, the audit operations each report type
 * queries, and the quick-action menu. Every method is static and the class holds no fields, so the
 * methods share no state and can be called in any order. Enum-driven colors come from GetColor and
 * reach WPF through ConvertColorToBrush. Each call builds new lists, except that several
 * GetAuditOperations branches hand back OperationConstant's list without copying it.
 */
using NormeZo.BarChartControl;
using NormeZo.Models.Charts;
using NormeZo.PieControls;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Helper;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ReportItemType = Cyrenex.SPMigrator.SKModels.Governance.ReportItemType;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {
        /// <summary>
        /// Turns a color string into a WPF Color with ColorConverter, which takes named colors such
        /// as "Red" or hex forms such as "#FF0000". A string it cannot parse makes the call throw
        /// rather than fall back to a default, so callers must pass a valid code. The value is
        /// copied straight through, with no check on sign or size.
        /// </summary>
        public static PieSegment CreatePieSegment(string name, string colorCode, int value)
        {
            return new PieSegment
            {
                Name = name,
                Color = (Color)ColorConverter.ConvertFromString(colorCode),
                Value = value
            };
        }

        /// <summary>
        /// The displayed name is the caller's name when one is given, otherwise the enum value's
        /// description from EnumHelper. The color is always taken from GetColor for the enum value,
        /// so passing a custom name never changes the color. Both tooltip forms are stored as given
        /// and stay null when omitted.
        /// </summary>
        public static Legend CreateLegend(Enum legendName, int value, List<KeyValuePair<string, string>> toolTips = null, string name = null, string tooltip = null)
        {
            return new Legend
            {
                Name = name ?? EnumHelper.GetEnumDescription(legendName),
                Value = value,
                Color = ConvertColorToBrush(GetColor(legendName)),
                Tooltip = tooltip,
                Tooltips = toolTips
            };
        }

        public static Brush ConvertColorToBrush(string colorCode)
        {
            // BrushConverter parses the same string forms as ColorConverter and yields a brush,
            // cast here to the Brush base type. A code it cannot parse throws, and that exception
            // reaches CreateLegend and both filter builders below, since they all call this.
            return (Brush)new BrushConverter().ConvertFromString(colorCode);
        }

        /// <summary>
        /// Builds one selectable filter entry per WarningOrErrorTag value, colored via GetColor.
        /// Entries follow the order Enum.GetValues returns, which is sorted by underlying value
        /// rather than by declaration.
        /// </summary>
        public static List<FilterByCategory<WarningOrErrorTag>> PrepareFilterModel(bool isItFromDialog = false)
        {
            List<FilterByCategory<WarningOrErrorTag>> filterByCategories = new List<FilterByCategory<WarningOrErrorTag>>();
            foreach (var item in (WarningOrErrorTag[])Enum.GetValues(typeof(WarningOrErrorTag)))
            {
                // Default is always left out. SharedWithSpecificUsers is kept only when the list
                // is built for a dialog: with isItFromDialog false that tag fails the
                // parenthesized test and is skipped, while with true the test passes for every
                // non-Default tag.
                if (item != WarningOrErrorTag.Default && (isItFromDialog || item != WarningOrErrorTag.SharedWithSpecificUsers))
                    filterByCategories.Add(new FilterByCategory<WarningOrErrorTag>
                    {
                        Name = item,
                        Color = ConvertColorToBrush(GetColor(item))
                    });
            }
            // The list is never null; it is empty when no value passes the filter.
            return filterByCategories;
        }

        /// <summary>
        /// Splits SPWarningOrError values into two views chosen by isContentModule, skipping
        /// Default in both and coloring each entry via GetColor.
        /// </summary>
        public static List<FilterByCategory<SPWarningOrError>> PrepareSpFilterModel(bool isContentModule)
        {
            List<FilterByCategory<SPWarningOrError>> filterByCategories = new List<FilterByCategory<SPWarningOrError>>();
            foreach (var item in (SPWarningOrError[])Enum.GetValues(typeof(SPWarningOrError)))
            {
                if (item != SPWarningOrError.Default)
                {
                    if (isContentModule)
                    {
                        // The content module sees only these four values, whatever else the enum
                        // holds.
                        if (item == SPWarningOrError.OverlappingSites || item == SPWarningOrError.MIMMappingNotFound || item == SPWarningOrError.TooManyWorkflow || item == SPWarningOrError.UnsupportedFeature)
                            filterByCategories.Add(new FilterByCategory<SPWarningOrError>
                            {
                                Name = item,
                                Color = ConvertColorToBrush(GetColor(item))
                            });
                    }
                    else
                    {
                        // Every other module sees every value except Default and the three
                        // content-only values named here. OverlappingSites is the one value that
                        // appears in both views.
                        if (item != SPWarningOrError.MIMMappingNotFound && item != SPWarningOrError.TooManyWorkflow && item != SPWarningOrError.UnsupportedFeature)
                            filterByCategories.Add(new FilterByCategory<SPWarningOrError>
                            {
                                Name = item,
                                Color = ConvertColorToBrush(GetColor(item))
                            });
                    }
                }
            }
            return filterByCategories;
        }

        /// <summary>
        /// Returns the default column set for the SP inventory grid, rebuilt on every call so a
        /// caller can toggle IsSelected without affecting later calls. Headers that set IsSelected
        /// start selected. Status, Title, Type, Size and Content Type also set CanEnable to false,
        /// and any property not set keeps DataGridHeader's default.
        /// </summary>
        public static List<DataGridHeader> PrepareSPInventoryDataGridHeader()
        {
            return new List<DataGridHeader>
            {
                new DataGridHeader
                {
                     // The first entry is the Constant.SelectAll pseudo-header rather than a data
                     // column, and it sets neither flag here.
                     Name =Constant.SelectAll
                },
                new DataGridHeader
                {
                     Name = "Status",
                     IsSelected = true,
                     CanEnable = false
                },
                new DataGridHeader
                {
                     Name = "Title",
                     IsSelected = true,
                     CanEnable = false
                },
                new DataGridHeader
                {
                     Name = "Type",
                     IsSelected = true,
                     CanEnable = false
                },
                 new DataGridHeader
                {
                     Name = "URL",
                     IsSelected = true
                },
                new DataGridHeader
                {
                     Name = "Issues",
                     IsSelected = true
                },
                new DataGridHeader
                {
                     Name = "Size",
                     IsSelected = true,
                     CanEnable = false
                },
                new DataGridHeader
                {
                     Name = "Author"
                },
                new DataGridHeader
                {
                     Name = "Editor"
                },
                new DataGridHeader
                {
                     Name = "File Extension"
                },
                new DataGridHeader
                {
                     Name = "Created Date",
                      IsSelected = true
                },
                new DataGridHeader
                {
                     Name = "Has Unique Permissions",
                     IsSelected = true
                },
                new DataGridHeader
                {
                     Name = "Template"
                },
                 new DataGridHeader
                {
                     Name = "Workflow Association"
                },
                 new DataGridHeader
                {
                     Name = "Site Name"
                },
                 new DataGridHeader
                {
                     Name = "Site URL"
                },
                 new DataGridHeader
                {
                     Name = "List Name"
                },
                 new DataGridHeader
                {
                     Name = "List URL"
                },
                 new DataGridHeader
                 {
                     Name ="Subsites (Total)"
                 },
                 new DataGridHeader
                 {
                     Name = "Subsites (Direct)"
                 },
                 new DataGridHeader { Name = "Lists" },
                 new DataGridHeader { Name = "Items" },
                 new DataGridHeader { Name = "Permissions" },
                 new DataGridHeader {
                     Name = "Last Modified",
                     IsSelected = true
                 },
                 new DataGridHeader { Name = "Version" },
                 new DataGridHeader {
                     Name = "No of Versions" ,
                     IsSelected = true
                 },
                 new DataGridHeader {
                     Name = "Content Type",
                     IsSelected = true,
                     CanEnable = false
                 }
            };
        }

        /// <summary>
        /// Returns the file-share inventory column set, shaped by migrationModule: a shared block
        /// of fourteen headers, an optional Item Level column, then one of two tail blocks. The
        /// resulting counts are 17 for ManageSites (14 + Item Level + Owner + Is Hidden), 18 for
        /// PermissionReport (14 + four extra columns) and 16 for any other module.
        /// </summary>
        public static List<DataGridHeader> PrepareFSInventoryDataGridHeader(MigrationModule migrationModule)
        {
            // Authors is the one shared data column whose default selection depends on the module:
            // it starts selected only under ManageSites.
            List<DataGridHeader> dataGridHeader = new List<DataGridHeader>
            {
                new DataGridHeader
                {
                     // The select-all header starts selected for every module except
                     // PermissionReport.
                     Name = Constant.SelectAll,
                     IsSelected = migrationModule != MigrationModule.PermissionReport
                },
                new DataGridHeader
                {
                     Name = "Status",
                     IsSelected = true,
                     CanEnable = false
                },
                new DataGridHeader
                {
                     Name = "Name",
                     IsSelected = true
                },
                  new DataGridHeader
                {
                     Name = "Location",
                     IsSelected = true
                },
                  new DataGridHeader
                {
                     Name = "Issues",
                     IsSelected = true
                },
                new DataGridHeader
                {
                     Name = "Authors",
                     IsSelected = migrationModule == MigrationModule.ManageSites
                },
                new DataGridHeader
                {
                     Name = "Has Unique Permissions",
                     IsSelected = true
                },
                new DataGridHeader
                {
                     Name = "Permissions",
                     IsSelected = true
                },
                new DataGridHeader
                {
                     Name = "Url Length",
                     IsSelected = true
                },
                 new DataGridHeader
                {
                     Name = "File Type",
                     IsSelected = true
                },
                  new DataGridHeader
                {
                     Name = "Number of files",
                     IsSelected = true
                },
                new DataGridHeader
                {
                     Name = "Size",
                     IsSelected = true
                },
                new DataGridHeader
                {
                     Name = "Created",
                     IsSelected = true
                },
                  new DataGridHeader
                {
                     Name = "Modified",
                     IsSelected = true
                }
            };

            // Item Level is appended after Modified, so for ManageSites it sits between the shared
            // block and the Owner and Is Hidden pair.
            if (migrationModule == MigrationModule.ManageSites)
            {
                dataGridHeader.Add(new DataGridHeader
                {
                    Name = "Item Level",
                    IsSelected = true
                });
            }

            // PermissionReport gets four columns that start unselected. Every other module,
            // ManageSites included, gets Owner and Is Hidden, both selected, instead.
            if (migrationModule == MigrationModule.PermissionReport)
            {
                dataGridHeader.AddRange(new List<DataGridHeader>
                {
                     new DataGridHeader
                     {
                         Name = "Last Modified By"
                     },
                     new DataGridHeader
                     {
                         Name = "Site Url"
                     },
                     new DataGridHeader
                     {
                         Name = "No of Versions"
                     },
                     new DataGridHeader
                     {
                        Name = "Aspect Names"
                     }
               });
            }
            else
            {
                dataGridHeader.AddRange(new List<DataGridHeader>
                {
                     new DataGridHeader
                     {
                         Name = "Owner",
                         IsSelected = true
                     },
                     new DataGridHeader
                     {
                         Name = "Is Hidden",
                         IsSelected = true
                     }
               });
            }
            return dataGridHeader;
        }

        /// <summary>
        /// Formats itemsCount as a share of totalItemsCount with two decimals using the current
        /// culture's N2 format, so group separators and the decimal mark follow that culture. For
        /// example, 1 of 3 gives "33.33%", and 2500 of 1000 gives "250.00%" because no clamping is
        /// done.
        /// </summary>
        public static string CalculatePercentage(double itemsCount, double totalItemsCount)
        {
            // Dividing by a zero total would give NaN or infinity, so this branch short-circuits
            // and formats the zero total itself, producing a zero percentage whatever itemsCount
            // is.
            if (totalItemsCount == 0) return totalItemsCount.ToString("N2") + "%";
            else return ((itemsCount / totalItemsCount) * 100).ToString("N2") + "%";
        }

        /// <summary>
        /// Maps a governance report type to the audit operations its query covers. Branches that
        /// assign an OperationConstant list directly return that list as OperationConstant exposes
        /// it, without copying it here.
        /// </summary>
        public static List<SKModels.Governance.AuditOperation> GetAuditOperations(ReportItemType reportItemType)
        {
            // The null start is always overwritten, because the switch has a default branch.
            List<SKModels.Governance.AuditOperation> operations = null;
            switch (reportItemType)
            {
                // All six folder, file and sharing report types share the sharing-link activity
                // list.
                case ReportItemType.FolderReport:
                case ReportItemType.UsersPermissionForFolders:
                case ReportItemType.UsersPermissionForFiles:
                case ReportItemType.FilePermissionsByFolders:
                case ReportItemType.UserSharingFiles:
                case ReportItemType.UserSharingFolders:
                    operations = SKModels.Governance.OperationConstant.ListOfSharingLinkActivities;
                    break;
                case ReportItemType.AuthorsActivity:
                    // A fresh list is built so that AddRange fills a new list instead of appending
                    // editor operations onto OperationConstant's author list. An operation present
                    // in both source lists appears twice, since nothing removes duplicates.
                    var authorsOperations = new List<SKModels.Governance.AuditOperation>();
                    authorsOperations.AddRange(SKModels.Governance.OperationConstant.AuthorOperations);
                    authorsOperations.AddRange(SKModels.Governance.OperationConstant.EditorOperations);
                    operations = authorsOperations;
                    break;
                case ReportItemType.VisitorsActivity:
                    operations = SKModels.Governance.OperationConstant.VisitorOperations;
                    break;
                // The permission management, permission change and inheritance report types all
                // query the security operations.
                case ReportItemType.ManagePermissionsReport:
                case ReportItemType.PermissionsChangedActivity:
                case ReportItemType.PermissionsRemovedActivity:
                case ReportItemType.PermissionInheritanceBroken:
                case ReportItemType.PermissionInheritanceRestored:
                case ReportItemType.UsersPermissionReport:
                    operations = SKModels.Governance.OperationConstant.SecurityOperations;
                    break;
                case ReportItemType.AllUsersActivity:
                    // Follows the same pattern as the authors case. It concatenates page and file,
                    // sharing, and security activities, in that order, into a new list without
                    // removing duplicates.
                    var allUsersOperations = new List<SKModels.Governance.AuditOperation>();
                    allUsersOperations.AddRange(SKModels.Governance.OperationConstant.PageAndFileActivities);
                    allUsersOperations.AddRange(SKModels.Governance.OperationConstant.ListOfSharingActivies);
                    allUsersOperations.AddRange(SKModels.Governance.OperationConstant.SecurityOperations);
                    operations = allUsersOperations;
                    break;
                case ReportItemType.CreatedModifiedDeletedSites:
                    operations = SKModels.Governance.OperationConstant.CreatedModifiedDeletedSiteOperations;
                    break;
                default:
                    // Any report type not named above falls back to every AuditOperation value
                    // EnumHelper returns except None, collected into a new list.
                    operations = EnumHelper.GetEnums<SKModels.Governance.AuditOperation>().Where(s => s != SKModels.Governance.AuditOperation.None).ToList();
                    break;
            }
            return operations;
        }

        /// <summary>
        /// Builds the quick-action menu of 23 entries, each named by its enum description and
        /// grouped by Category: 3 under PermissionSummaryReports, 14 under ManagePermissions and 6
        /// under ManageSites. ReviewYourImport and DeletedSites set CanShow to false, and every
        /// other entry leaves CanShow at the SMQuickAction default. AccessAccess sits in the
        /// summary-reports group, while AccessAllow sits under ManagePermissions.
        /// </summary>
        public static List<SMQuickAction> PrepareQuickActions()
        {
            return new List<SMQuickAction>
            {
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.PermissionsByTargetReport) , Category = Category.PermissionSummaryReports, QuickAction = QuickAction.PermissionsByTargetReport } ,
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.PermissionMappingByTarget) , Category = Category.PermissionSummaryReports, QuickAction = QuickAction.PermissionMappingByTarget},
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.AccessAccess) , Category = Category.PermissionSummaryReports, QuickAction = QuickAction.AccessAccess},
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.AccessAllow) , Category = Category.ManagePermissions, QuickAction = QuickAction.AccessAllow},
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.AccessPermissionDashboard) , Category = Category.ManagePermissions, QuickAction = QuickAction.AccessPermissionDashboard},
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.UploadAPermissionFilesForImport) , Category = Category.ManagePermissions, QuickAction = QuickAction.UploadAPermissionFilesForImport},
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.ReviewYourImport) , Category = Category.ManagePermissions, QuickAction = QuickAction.ReviewYourImport, CanShow = false},
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.ViewHistory) , Category = Category.ManagePermissions, QuickAction = QuickAction.ViewHistory},
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.ViewReportTasks) , Category = Category.ManagePermissions, QuickAction = QuickAction.ViewReportTasks},
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.ViewMappingTasks) , Category = Category.ManagePermissions, QuickAction = QuickAction.ViewMappingTasks},
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.ModifyPermissions) , Category = Category.ManagePermissions, QuickAction = QuickAction.ModifyPermissions },
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.ImportPermissionCSV) , Category = Category.ManagePermissions, QuickAction = QuickAction.ImportPermissionCSV },
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.ViewMappingReport) , Category = Category.ManagePermissions, QuickAction = QuickAction.ViewMappingReport },
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.CopyPermissions) , Category = Category.ManagePermissions, QuickAction = QuickAction.CopyPermissions },
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.ExportPermissions) , Category = Category.ManagePermissions, QuickAction = QuickAction.ExportPermissions },
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.CleanUpPermissions) , Category = Category.ManagePermissions, QuickAction = QuickAction.CleanUpPermissions },
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.PermissionsComparison) , Category = Category.ManagePermissions, QuickAction = QuickAction.PermissionsComparison },
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.Sites2010PreMigrationInventory), Category = Category.ManageSites, QuickAction = QuickAction.Sites2010PreMigrationInventory },
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.SPSiteAndListsInventory), Category = Category.ManageSites, QuickAction = QuickAction.SPSiteAndListsInventory },
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.FileShareInventory), Category = Category.ManageSites, QuickAction = QuickAction.FileShareInventory },
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.SPMigrationAssistant), Category = Category.ManageSites, QuickAction = QuickAction.SPMigrationAssistant },
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.MyDownloads), Category = Category.ManageSites, QuickAction = QuickAction.MyDownloads},
                new SMQuickAction{Name = EnumHelper.GetEnumDescription(QuickAction.DeletedSites), Category = Category.ManageSites, QuickAction = QuickAction.DeletedSites, CanShow = false }
            };
        }
    }
}
