/*
 * Builds the column-header sets for data grids whose columns describe lists, libraries and sites.
 * Most methods take the list returned by FillAndGetDefaultValues and append a fixed block of
 * DataGridHeader entries created inline. They sort only that block by Name and return the combined
 * list. GetHiddenListsColumns instead reuses GetListLibrariesColumns(true) and drops its "Hidden"
 * entry. Each header sets a Name and may also set IsSelected, CanEnable and an SGFieldType
 * ControlType such as Date, Toggle, Label or RoundProgressBar.
 */
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    /// <summary>
    /// ModelHelper class exposes static members to create the Model as and when required along with hard-coded data.
    /// </summary>
    public static partial class ModelHelper
    {
        /// <summary>
        /// Top libraries with highest documents.
        /// </summary>
        /// <returns>List of DataGridHeader</returns>
        public static List<DataGridHeader> GetTopLibrariesWithHighestDocumentsColumns()
        {
            // The list from FillAndGetDefaultValues is the base of the result. Whatever it holds
            // stays ahead of the 30 columns appended below, so those default entries keep their
            // own order and are not re-sorted by the OrderBy at the end.
            var colsList = FillAndGetDefaultValues();
            // AddRange enumerates the OrderBy result at once, so the temporary list and its sorted
            // sequence are built, consumed and discarded in this single call. The order in which
            // the headers are written below therefore has no effect on the final order; only Name
            // decides it.
            colsList.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader
                {
                    // Here Web Title is preselected but leaves CanEnable unset. The same column is
                    // locked with CanEnable = false in the other list-level methods of this file.
                    // This block is the only one with a "Total File Stream Size" column, and it
                    // shares no ControlType with its neighbours beyond the flags set here.
                    Name = "Web Title",
                    IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "List Title",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "List Url",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "List Template",
                    IsSelected = true,
                    ControlType = SGFieldType.Label
                },
                new DataGridHeader
                {
                    Name = "Files Count",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "Total File Stream Size",
                    ControlType = SGFieldType.RoundProgressBar
                },
                new DataGridHeader
                {
                    Name = "Items count",
                    IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "Total Size",
                    ControlType = SGFieldType.RoundProgressBar
                },
                new DataGridHeader
                {
                    Name = "Last Item Modified Date",
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Has Unique Permissions",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Has Item with Unique Permissions",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Created",
                    IsSelected = true,
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Description"
                },
                new DataGridHeader
                {
                    Name = "Content Approval",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Version History",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Major and Minor Versions",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Major Version Limit"
                },
                new DataGridHeader
                {
                    Name = "Major With Minor Versions Limit"
                },
                new DataGridHeader
                {
                    Name = "Draft Item Security"
                },
                new DataGridHeader
                {
                    Name = "Require Check Out",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Make New Folder",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Management of Content Types",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Last Modified",
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Last Item Deleted Date"
                },
                new DataGridHeader
                {
                    Name = "Total Folders Count"
                },
                new DataGridHeader
                {
                    Name = "Base Type",
                    ControlType = SGFieldType.Label
                },
                new DataGridHeader
                {
                    Name = "Attachments",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Hidden",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Is Application List",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Is Catalog",
                    ControlType = SGFieldType.Toggle
                }
            }.OrderBy(s => s.Name));
            // The returned list holds the default entries followed by the 30 headers in ascending
            // Name order. OrderBy uses the default string comparer, which is culture-sensitive.
            // For example, "Is Application List" and "Is Catalog" come before "Items count",
            // because the second letters compare as s before t. A shorter prefix such as "Created"
            // would also sort before a longer name that begins with it.
            return colsList;
        }

        /// <summary>
        /// Libraries with unique permissions.
        /// </summary>
        /// <returns>List of DataGridHeader</returns>
        public static List<DataGridHeader> GetListLibWithUniquePermissionsColumns()
        {
            // As in the other builders, new headers are appended to whatever
            // FillAndGetDefaultValues returns. Changing that method changes the leading entries of
            // every column set in this file at once.
            var colsList = FillAndGetDefaultValues();
            // This block also has 30 headers, but it differs from the top-libraries set. It adds
            // "Unique Item Count" and drops "Total File Stream Size". More columns are preselected
            // and locked: the two unique-permission toggles, Items count and Last Item Modified
            // Date are all IsSelected, and several carry CanEnable = false.
            colsList.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader
                {
                    // Web Title is locked here with CanEnable = false, while the top-libraries set
                    // leaves it unlocked. Each method builds its own header objects, so a flag
                    // changed here does not leak into other column sets.
                    Name = "Web Title",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "List Title",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "List Url",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "List Template",
                    IsSelected = true,
                    ControlType = SGFieldType.Label
                },
                new DataGridHeader
                {
                    Name = "Items count",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "Unique Item Count",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "Last Item Modified Date",
                    IsSelected = true,
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Has Unique Permissions",
                    IsSelected = true,
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Has Item with Unique Permissions",
                    IsSelected = true,
                    CanEnable = false,
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Created",
                    IsSelected = true,
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Description"
                },
                new DataGridHeader
                {
                    Name = "Content Approval",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Version History",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Major and Minor Versions",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Major Version Limit"
                },
                new DataGridHeader
                {
                    Name = "Major With Minor Versions Limit"
                },
                new DataGridHeader
                {
                    Name = "Draft Item Security"
                },
                new DataGridHeader
                {
                    Name = "Require Check Out",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Make New Folder",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Management of Content Types",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Last Modified",
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Last Item Deleted Date"
                },
                new DataGridHeader
                {
                    Name = "Files Count"
                },
                new DataGridHeader
                {
                    Name = "Total Size",
                    ControlType = SGFieldType.RoundProgressBar
                },
                new DataGridHeader
                {
                    Name = "Total Folders Count"
                },
                new DataGridHeader
                {
                    Name = "Base Type",
                    ControlType = SGFieldType.Label
                },
                new DataGridHeader
                {
                    Name = "Attachments",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Hidden",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Is Application List",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Is Catalog",
                    ControlType = SGFieldType.Toggle
                }
            }.OrderBy(s => s.Name));
            // The sort covers only the appended block, and OrderBy is stable. Two headers with the
            // same Name would keep their written order, and nothing here removes duplicates. For
            // example, "Has Item with Unique Permissions" sorts after "Has Unique Permissions"
            // because "Has I" compares before "Has U".
            return colsList;
        }

        /// <summary>
        /// Hidden Lists.
        /// </summary>
        /// <returns>List of DataGridHeader</returns>
        public static List<DataGridHeader> GetHiddenListsColumns()
        {
            // The filter drops any header whose Name equals "Hidden" by ordinal, case-sensitive
            // comparison, so a column named "hidden" would survive. The filter is applied to the
            // list from GetListLibrariesColumns(true), and ToList builds a new list. If no entry
            // matches, the result holds the same entries in the same order.
            return GetListLibrariesColumns(true).Where(s => s.Name != "Hidden").ToList();
        }

        /// <summary>
        /// Empty Lists.
        /// </summary>
        /// <returns>List of DataGridHeader</returns>
        public static List<DataGridHeader> GetEmptyListsColumns()
        {
            // The empty-lists set shares the default base with the other builders. It differs only
            // in the block appended below.
            var colsList = FillAndGetDefaultValues();
            // This block has 24 headers. Compared with the top-libraries set, it has no Files
            // Count, Items count, Total File Stream Size, Total Size, Total Folders Count or "Has
            // Item with Unique Permissions" column. Its seven preselected columns are all locked
            // with CanEnable = false, and the rest leave both flags unset.
            colsList.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader
                {
                    // All of the preselected columns that follow, up to and including Created, are
                    // also locked. This includes List Template, Last Item Modified Date and Has
                    // Unique Permissions, which are not locked in the top-libraries set.
                    Name = "Web Title",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "List Title",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "List Url",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "List Template",
                    IsSelected = true,
                    CanEnable = false,
                    ControlType = SGFieldType.Label
                },
                new DataGridHeader
                {
                    Name = "Last Item Modified Date",
                    IsSelected = true,
                    CanEnable = false,
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Has Unique Permissions",
                    IsSelected = true,
                    CanEnable = false,
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Created",
                    IsSelected = true,
                    CanEnable = false,
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Description"
                },
                new DataGridHeader
                {
                    Name = "Content Approval",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Version History",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Major and Minor Versions",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Major Version Limit"
                },
                new DataGridHeader
                {
                    Name = "Major With Minor Versions Limit"
                },
                new DataGridHeader
                {
                    Name = "Draft Item Security"
                },
                new DataGridHeader
                {
                    Name = "Require Check Out",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Make New Folder",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Management of Content Types",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Last Modified",
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Last Item Deleted Date"
                },
                new DataGridHeader
                {
                    Name = "Base Type",
                    ControlType = SGFieldType.Label
                },
                new DataGridHeader
                {
                    Name = "Attachments",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Hidden",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Is Application List",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Is Catalog",
                    ControlType = SGFieldType.Toggle
                }
            }.OrderBy(s => s.Name));
            // The result is the default entries followed by the 24 headers sorted by Name. For
            // example, "Base Type" precedes "Content Approval", which precedes "Created", which
            // precedes "Description".
            return colsList;
        }

        /// <summary>
        /// Sites with last activity.
        /// </summary>
        /// <returns>List of DataGridHeader</returns>
        public static List<DataGridHeader> GetSitesWithActivitiesColumns()
        {
            // The site-level builders below start from the same default base as the list-level
            // ones. The block appended after it is what makes each one a site view.
            var colsList = FillAndGetDefaultValues();
            // This block has 22 site headers. Eight of them are preselected: Site Name, Site Url,
            // Last Modified, Primary Admin, Template, Storage Used, Date Created and Created by.
            // Only Site Name, Site Url and Template are locked. Storage Used is the only
            // RoundProgressBar column, and Microsoft 365 Group and External Sharing use Toggle.
            colsList.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader
                {
                    // Site Name and Site Url carry the same locked, preselected flags in all three
                    // site-level methods. Template is locked only in this method; the other two
                    // site methods leave it unlocked.
                    Name = "Site Name",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "Site Url",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "Last Modified",
                    IsSelected = true,
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Primary Admin",
                    IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "Template",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "Storage Used",
                    IsSelected = true,
                    ControlType = SGFieldType.RoundProgressBar
                },
                new DataGridHeader
                {
                    Name = "Date Created",
                    IsSelected = true,
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Created by",
                    IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "Site Id"
                },
                new DataGridHeader
                {
                    Name = "Secondary Admin"
                },
                new DataGridHeader
                {
                    Name = "Total Lists"
                },
                new DataGridHeader
                {
                    Name = "Total Libraries"
                },
                new DataGridHeader
                {
                    Name = "Total Items"
                },
                new DataGridHeader
                {
                    Name = "Total Files"
                },
                new DataGridHeader
                {
                    Name = "Depth"
                },
                new DataGridHeader
                {
                    Name = "Microsoft 365 Group",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Files Viewed or Edited"
                },
                new DataGridHeader
                {
                    Name = "Page Views"
                },
                new DataGridHeader
                {
                    Name = "Page Visits"
                },
                new DataGridHeader
                {
                    Name = "Files"
                },
                new DataGridHeader
                {
                    Name = "External Sharing",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Description"
                }
            }.OrderBy(s => s.Name));
            // After sorting, the tail reads as follows. "Date Created" precedes "Depth" because a
            // sorts before e. "Files" precedes "Files Viewed or Edited" as the shorter prefix.
            // "Total Files" precedes "Total Items", "Total Libraries" and "Total Lists".
            return colsList;
        }

        /// <summary>
        /// Sites with storage used & allocation.
        /// </summary>
        /// <returns>List of DataGridHeader</returns>
        public static List<DataGridHeader> GetSitesWithSizeColumns()
        {
            // Same default base as the other site views. The storage columns appended below are
            // what set this method apart.
            var colsList = FillAndGetDefaultValues();
            // This block has 26 headers. It adds Storage, Storage Percentage Used, Storage Maximum
            // Level, Storage Warning Level and Storage Quota Type to the site columns, and it has
            // no "Date Created" column. Storage Used and Storage are both preselected and locked,
            // while Storage Maximum Level and Storage Warning Level use RoundProgressBar but are
            // not preselected.
            colsList.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader
                {
                    // Template here is preselected but, unlike in GetSitesWithActivitiesColumns,
                    // not locked. Storage Percentage Used is preselected without a ControlType, so
                    // it keeps whatever default DataGridHeader gives it.
                    Name = "Site Name",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "Site Url",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "Last Modified",
                    IsSelected = true,
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Primary Admin",
                    IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "Template",
                    IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "Storage Used",
                    ControlType = SGFieldType.RoundProgressBar,
                    IsSelected = true,
                    CanEnable = false

                },
                new DataGridHeader
                {
                    Name = "Storage",
                    ControlType = SGFieldType.RoundProgressBar,
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "Storage Percentage Used",
                    IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "Storage Maximum Level",
                    ControlType = SGFieldType.RoundProgressBar
                },
                new DataGridHeader
                {
                    Name = "Storage Warning Level",
                    ControlType = SGFieldType.RoundProgressBar
                },
                new DataGridHeader
                {
                    Name = "Storage Quota Type"
                },
                new DataGridHeader
                {
                    Name = "Created by",
                    IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "Site Id"
                },
                new DataGridHeader
                {
                    Name = "Secondary Admin"
                },
                new DataGridHeader
                {
                    Name = "Total Lists"
                },
                new DataGridHeader
                {
                    Name = "Total Libraries"
                },
                new DataGridHeader
                {
                    Name = "Total Items"
                },
                new DataGridHeader
                {
                    Name = "Total Files"
                },
                new DataGridHeader
                {
                    Name = "Depth"
                },
                new DataGridHeader
                {
                    Name = "Microsoft 365 Group",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Files Viewed or Edited"
                },
                new DataGridHeader
                {
                    Name = "Page Views"
                },
                new DataGridHeader
                {
                    Name = "Page Visits"
                },
                new DataGridHeader
                {
                    Name = "Files"
                },
                new DataGridHeader
                {
                    Name = "External Sharing",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Description"
                }
            }.OrderBy(s => s.Name));
            // The sort places the storage columns together, because they share the "Storage"
            // prefix. The order is "Storage", "Storage Maximum Level", "Storage Percentage Used",
            // "Storage Quota Type", "Storage Used", "Storage Warning Level". "Storage" comes first
            // as the shorter prefix of the others.
            return colsList;
        }

        /// <summary>
        /// Sites with last activity.
        /// </summary>
        /// <returns>List of DataGridHeader</returns>
        public static List<DataGridHeader> GetSitesWithLastModifiedColumns()
        {
            // Same default base as the other site views. The "Last Activity" column appended below
            // is what distinguishes this method.
            var colsList = FillAndGetDefaultValues();
            // This block has 23 headers. It matches the activities set except that it adds "Last
            // Activity" and that Template is not locked. Last Activity and Last Modified are both
            // Date columns, preselected and locked, so they cannot be toggled off while the other
            // preselected columns can.
            colsList.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader
                {
                    // As in the other site views, Site Name and Site Url are preselected and
                    // locked. Storage Used is preselected here but left unlocked.
                    Name = "Site Name",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "Site Url",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = "Last Activity",
                    IsSelected = true,
                    CanEnable = false,
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Last Modified",
                    IsSelected = true,
                    CanEnable = false,
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Primary Admin",
                    IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "Template",
                    IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "Storage Used",
                    ControlType = SGFieldType.RoundProgressBar,
                    IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "Date Created",
                    IsSelected = true,
                    ControlType = SGFieldType.Date
                },
                new DataGridHeader
                {
                    Name = "Created by",
                    IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "Site Id"
                },
                new DataGridHeader
                {
                    Name = "Secondary Admin"
                },
                new DataGridHeader
                {
                    Name = "Total Lists"
                },
                new DataGridHeader
                {
                    Name = "Total Libraries"
                },
                new DataGridHeader
                {
                    Name = "Total Items"
                },
                new DataGridHeader
                {
                    Name = "Total Files"
                },
                new DataGridHeader
                {
                    Name = "Depth"
                },
                new DataGridHeader
                {
                    Name = "Microsoft 365 Group",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Files Viewed or Edited"
                },
                new DataGridHeader
                {
                    Name = "Page Views"
                },
                new DataGridHeader
                {
                    Name = "Page Visits"
                },
                new DataGridHeader
                {
                    Name = "Files"
                },
                new DataGridHeader
                {
                    Name = "External Sharing",
                    ControlType = SGFieldType.Toggle
                },
                new DataGridHeader
                {
                    Name = "Description"
                }
            }.OrderBy(s => s.Name));
            // The result is the default entries followed by the 23 headers in ascending Name
            // order. "Last Activity" lands directly before "Last Modified", because A sorts before
            // M after the shared "Last " prefix.
            return colsList;
        }

    }
}
