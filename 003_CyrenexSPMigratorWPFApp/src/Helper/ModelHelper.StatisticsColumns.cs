/*
 * Builds the column definitions for several statistics, permission, activity and user data grids,
 * each returned as a list of DataGridHeader objects. Every builder follows the same path: it gets
 * a starting list from FillAndGetDefaultValues, then appends its own report-specific headers
 * sorted by Name and returns the combined list. The default columns keep whatever order
 * FillAndGetDefaultValues gives them and come before the sorted ones, so only the appended block
 * is alphabetical. Each header marks its grid behaviour through IsSelected, CanEnable and an
 * optional SGFieldType ControlType. The methods share no state, and each call creates its appended
 * headers anew.
 */
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {
        /// <summary>
        /// Column set for the site activity grid. The headers are written in a loose order in the
        /// source, but OrderBy sorts them by Name before they are appended. A name that sorts as a
        /// prefix of another comes first, so the block starts "Activity", "Activity Date",
        /// "Activity On", "Activity Path", and "Site" comes before "Site Collection Url" and "Site
        /// Name".
        /// </summary>
        public static List<DataGridHeader> GetSiteCurdOperationsColumns()
        {
            // The starting list is the one returned by FillAndGetDefaultValues, and AddRange
            // appends to that same list. The default columns therefore stay at the front, ahead of
            // the sorted block, and are not themselves re-sorted.
            var columns = FillAndGetDefaultValues();
            // OrderBy is lazy, but AddRange enumerates it at once, so the sort runs here. OrderBy
            // is a stable sort and uses the default string comparer. Nothing here checks the new
            // names against the defaults, so a name that appears in both lists shows up twice.
            columns.AddRange(
                new List<DataGridHeader>
                {
                    new DataGridHeader()
                    {
                        // Headers that only set Name leave IsSelected, CanEnable and ControlType
                        // at whatever DataGridHeader gives them by default. The five
                        // "Activity"-related and "User Name" headers below instead set IsSelected
                        // true and CanEnable false, and three of them also carry a DateTime,
                        // Choice or Lookup control type.
                        Name = "Id", 
                    },
                    new DataGridHeader()
                    {
                        Name = "User Name",IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "Activity Date",IsSelected=true,CanEnable=false,ControlType=SGFieldType.DateTime
                    },
                    new DataGridHeader()
                    {
                        Name = "Activity On",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Choice
                    },
                    new DataGridHeader()
                    {
                        Name = "Activity",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Lookup
                    },
                    new DataGridHeader()
                    {
                        Name = "Details",IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "Activity Path",IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "Site", 
                    },
                    new DataGridHeader()
                    {
                        Name = "Site Name" ,IsSelected=true,CanEnable=false
                    },
                                        new DataGridHeader()
                    {
                        Name = "Site Collection Url",
                    },
                    new DataGridHeader()
                    {
                        Name = "User Id", 
                    },
                    new DataGridHeader()
                    {
                        Name = "User Email", 
                    },
                    new DataGridHeader()
                    {
                        Name = "Modified Properties", 
                    },
                    new DataGridHeader()
                    {
                        Name = "Event Data", 
                    },
                }.OrderBy(s=>s.Name));
            // The returned list is the default columns followed by the fourteen activity headers,
            // in sorted order.
            return columns;
        }

        /// <summary>
        /// Column set for the popular documents or popular pages grid. The isPage flag changes only
        /// the first header's name, and through it that header's place in the sorted block. The
        /// other eight headers are identical for both cases.
        /// </summary>
        public static List<DataGridHeader> GetPopularDocumentsAndPagesColumns(bool isPage = true)
        {
            // Same pattern as the other builders: the default columns first, then this report's
            // headers appended after them.
            var columns = FillAndGetDefaultValues();
            columns.AddRange(
                new List<DataGridHeader>
                {
                    new DataGridHeader()
                    {
                        // Worked example of the sort: with isPage false, "Document Name" lands
                        // between "Creation Time" and "Item Url". With isPage true, "Site Page
                        // Name" lands after "Item Url" and just before "Site Url" and "Size",
                        // because 'P' sorts before 'U', and "Site" sorts before "Size" since 't'
                        // comes before 'z'.
                        Name = isPage? "Site Page Name": "Document Name",IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "Item Url",IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "Site Url",IsSelected=true
                    },
                                        new DataGridHeader()
                    {
                        Name = "Size", ControlType=SGFieldType.FileSize,IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "Last Item Modified Date",IsSelected=true
                    },

                    new DataGridHeader()
                    {
                        Name = "Action Count (Views)",IsSelected=true,CanEnable=false
                    },
                                        new DataGridHeader()
                    {
                        Name = "Actor Count (Unique viewers)",IsSelected=true,CanEnable=false
                    },
                                        new DataGridHeader()
                    {
                        Name = "Creation Time",
                    },
                    new DataGridHeader()
                    {
                        Name = "Web Title",
                    },
                }.OrderBy(s=>s.Name));
            // Returns the defaults plus nine headers. Size uses the FileSize control type, and
            // both view-count columns set IsSelected true with CanEnable false.
            return columns;
        }

        /// <summary>
        /// Column set for the grid of sites with unique permissions. Each call builds its ten
        /// appended headers anew, so changes a caller makes to these header objects do not carry
        /// over to the next call.
        /// </summary>
        public static List<DataGridHeader> GetSitesWithUniquePermissions()
        {
            // The starting list comes from FillAndGetDefaultValues, and the headers below are
            // appended after it.
            var columns = FillAndGetDefaultValues();
            columns.AddRange(
                new List<DataGridHeader>
                {
                                        new DataGridHeader()
                    {
                        // "Site Name", "Unique Permission Lists" and "Unique Permission Libraries"
                        // are the only headers here that set CanEnable false. "Site Url" and the
                        // two permission-count columns set only IsSelected true. After sorting,
                        // "Description" and "Direct Permissions" come first, and "Unique
                        // Permission Libraries" comes before "Unique Permission Lists" because
                        // "Librar" sorts before "Lists" ('b' before 's').
                        Name = "Site Name" ,IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "Site Url",IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "Last Activity",ControlType=SGFieldType.DateTime
                    },
                    new DataGridHeader()
                    {
                        Name = "Template"
                    },
                    new DataGridHeader()
                    {
                        Name = "Description"
                    },
                    new DataGridHeader()
                    {
                        Name = "Storage Used", ControlType=SGFieldType.FileSize
                    },

                    new DataGridHeader()
                    {
                        Name = "Permissions given through Groups",IsSelected=true
                    },
                                        new DataGridHeader()
                    {
                        Name = "Direct Permissions", IsSelected=true
                    },

                    new DataGridHeader()
                    {
                        Name = "Unique Permission Lists" ,CanEnable=false,IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "Unique Permission Libraries" ,CanEnable=false,IsSelected=true
                    },
                }.OrderBy(s=>s.Name));
            // Returns the defaults followed by the ten sorted headers. Last Activity uses the
            // DateTime control type and Storage Used uses FileSize.
            return columns;
        }
        /// <summary>
        /// Column set for the site statistics grid. This is one of the larger sets: twenty-two
        /// headers, with only the first thirteen in the source setting IsSelected true. Because the
        /// block is sorted, the source order has no effect on the order of the grid columns.
        /// </summary>
        public static List<DataGridHeader> GetSiteStatistics()
        {
            // As in every builder here, the defaults come first and are left untouched, while the
            // report headers are appended after them.
            var columns = FillAndGetDefaultValues();
            columns.AddRange(
                new List<DataGridHeader>
                {
                    new DataGridHeader()
                    {
                        // "Site Name", "Site Url", "Total Lists" and "Total Libraries" set
                        // CanEnable false alongside IsSelected true. The control types are
                        // DateTime for "Last Modified" and "Date Created", Boolean for "External
                        // Sharing" and "Microsoft 365 Group", and FileSize for "Storage Used".
                        // Sorting example: "Files" comes before "Files Viewed or Edited" because
                        // it is a prefix of it, and "Page Views" comes before "Page Visits"
                        // because 'e' comes before 's'.
                        Name = "Site Name",IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "Site Url",IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "Primary Admin",IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "Template",IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "Storage Used", ControlType=SGFieldType.FileSize,IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "Total Lists",IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "Total Libraries",IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "Depth",IsSelected=true
                    },

                    new DataGridHeader()
                    {
                        Name = "Last Modified" ,IsSelected=true,ControlType=SGFieldType.DateTime
                    },
                    new DataGridHeader()
                    {
                        Name = "Date Created" ,IsSelected=true,ControlType=SGFieldType.DateTime
                    },
                    new DataGridHeader()
                    {
                        Name = "Created by" ,IsSelected=true
                    },

                    new DataGridHeader()
                    {
                        Name = "External Sharing",ControlType=SGFieldType.Boolean,IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "Site Id"
                    },
                                        new DataGridHeader()
                    {
                        Name = "Secondary Admin"
                    },
                                        new DataGridHeader()
                    {
                        Name = "Total Items"
                    },
                                        new DataGridHeader()
                    {
                        Name = "Total Files"
                    },
                                        new DataGridHeader()
                    {
                        Name = "Microsoft 365 Group",ControlType=SGFieldType.Boolean
                    },
                                        new DataGridHeader()
                    {
                        Name = "Files Viewed or Edited"
                    },
                    new DataGridHeader()
                    {
                        Name = "Page Views"
                    },
                                        new DataGridHeader()
                    {
                        Name = "Page Visits"
                    },
                                        new DataGridHeader()
                    {
                        Name = "Files"
                    },
                                        new DataGridHeader()
                    {
                        Name = "Description"
                    },
                }.OrderBy(s=>s.Name));
            // Returns the defaults plus the twenty-two site headers, alphabetised.
            return columns;
        }

        /// <summary>
        /// Column set for lists and libraries that have unique permissions. Ten headers are
        /// appended.
        /// </summary>
        public static List<DataGridHeader> GetSecurityListLibWithUniquePermissions()
        {
            // The starting list from FillAndGetDefaultValues receives the sorted block at its end.
            var columns = FillAndGetDefaultValues();
            columns.AddRange(
                new List<DataGridHeader>
                {
                    new DataGridHeader()
                    {
                        // Four headers set CanEnable false and IsSelected true: "List Title", "Web
                        // Title", "Direct Permissions" and "Permissions given through Groups".
                        // "List Template" is a Choice and "Total Size" is a FileSize, and "Last
                        // Modified" here sets no control type. In sorted order, "List Template"
                        // precedes "List Title" ('e' before 'i'), and "List Title" precedes "List
                        // Url".
                        Name = "List Title",CanEnable=false,IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "List Url"
                    },
                    new DataGridHeader()
                    {
                        Name = "Web Title",CanEnable=false,IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "Site Url",
                    },
                    new DataGridHeader()
                    {
                        Name = "Last Modified",
                    },
                    new DataGridHeader()
                    {
                        Name = "List Template", ControlType=SGFieldType.Choice
                    },
                    new DataGridHeader()
                    {
                        Name = "Description"
                    },
                    new DataGridHeader()
                    {
                        Name = "Total Size",ControlType=SGFieldType.FileSize
                    },
                                        new DataGridHeader()
                    {
                        Name = "Direct Permissions",CanEnable=false,IsSelected=true
                    },
                                        new DataGridHeader()
                    {
                        Name = "Permissions given through Groups",CanEnable=false,IsSelected=true
                    }
                }.OrderBy(s=>s.Name));
            // Returns the defaults followed by the ten sorted list-permission headers.
            return columns;
        }

        /// <summary>
        /// Column set for lists and libraries grouped by template. It has thirty-one headers, a
        /// superset of most of the library settings columns built by GetLibrariesBySettings, with
        /// some flags and control types set differently. For example, "Last Modified" and "Last
        /// Item Deleted Date" carry DateTime here but no control type there.
        /// </summary>
        public static List<DataGridHeader> GetListLibrariesByTemplates()
        {
            // The defaults go first, then the thirty-one headers are appended in name order.
            var columns = FillAndGetDefaultValues();
            columns.AddRange(
                new List<DataGridHeader>
                {
					new DataGridHeader()
                    {
                        // Only "List Title", "List Url", "Web Title" and "List Template" set
                        // CanEnable false. Eleven headers set IsSelected true, ending with
                        // "Created". Sorting example: "Items count" comes after "Is Catalog"
                        // because 't' follows 's', and "Major Version Limit" comes after "Major
                        // and Minor Versions" because 'V' follows 'a' in the default string
                        // comparer.
                        Name = "List Title",IsSelected=true,CanEnable=false
                    },
					new DataGridHeader()
                    {
                        Name = "List Url",IsSelected=true,CanEnable=false
                    },                    
					new DataGridHeader()
                    {
                        Name = "Site"
                    },
					new DataGridHeader()
                    {
                        Name = "Web Id",IsSelected=true
                    },
					new DataGridHeader()
                    {
                        Name = "Web Title",IsSelected=true,CanEnable=false
                    },
					new DataGridHeader()
                    {
                        Name = "Site Url",IsSelected=true
                    },
					new DataGridHeader()
                    {
                        Name = "List Template",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Choice
                    },
                    new DataGridHeader()
                    {
                        Name = "Items count",IsSelected=true
                    },
					new DataGridHeader()
                    {
                        Name = "Total Size",ControlType=SGFieldType.FileSize,IsSelected=true
                    },
					new DataGridHeader()
                    {
                        Name = "Last Item Modified Date",IsSelected=true
                    },
					new DataGridHeader()
                    {
                        Name = "Has Unique Permissions", IsSelected=true,ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Has Item with Unique Permissions", IsSelected=true,ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Created",IsSelected=true,ControlType=SGFieldType.DateTime
                    },
					new DataGridHeader()
                    {
                        Name = "Description"
                    },
					new DataGridHeader()
                    {
                        Name = "Content Approval",ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Version History",ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Major and Minor Versions", ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Major Version Limit"
                    },
					new DataGridHeader()
                    {
                        Name = "Major With Minor Versions Limit"
                    },
					new DataGridHeader()
                    {
                        Name = "Draft Item Security"
                    },
					new DataGridHeader()
                    {
                        Name = "Require Check Out"
                    },
					new DataGridHeader()
                    {
                        Name = "Make New Folder", ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Management of Content Types",ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Last Modified",ControlType=SGFieldType.DateTime
                    },
					new DataGridHeader()
                    {
                        Name = "Last Item Deleted Date", ControlType=SGFieldType.DateTime
                    },
					new DataGridHeader()
                    {
                        Name = "Files Count"
                    },
					new DataGridHeader()
                    {
                        Name = "Total Folders Count"
                    },
					new DataGridHeader()
                    {
                        Name = "Base Type",ControlType=SGFieldType.Choice
                    },
					new DataGridHeader()
                    {
                        Name = "Attachments",ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Hidden",ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Is Application List",ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Is Catalog",ControlType=SGFieldType.Boolean
                    }
                }.OrderBy(s=>s.Name));
            // Returns the defaults followed by the thirty-one template-report headers.
            return columns;
        }
        /// <summary>
        /// Column set for the user statistics grid. Nine headers are appended. "Is Orphan" and
        /// "Site Collection Url" are the columns, besides "Name", that set CanEnable false.
        /// </summary>
        public static List<DataGridHeader> GetUserStatisticsDataGridHeader()
        {
            // The starting list comes from FillAndGetDefaultValues, and the user headers are
            // appended after it.
            var columns = FillAndGetDefaultValues();
            columns.AddRange(
                new List<DataGridHeader>
                {
                     new DataGridHeader()
                    {
                        // The Boolean control type is used for "Guest", "Is Site Admin" and "Is
                        // Orphan". After sorting, the order runs "Email", "Groups Count", "Guest",
                        // "Id", "Is Orphan", "Is Site Admin", "Login Name", "Name", "Site
                        // Collection Url". "Id" precedes "Is ..." because 'd' precedes 's'.
                        Name = "Id"
                    },
                    new DataGridHeader()
                    {
                        Name = "Name",IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "Email",IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "Login Name",
                    },
                    new DataGridHeader()
                    {
                        Name = "Guest",ControlType=SGFieldType.Boolean
                    },
                    new DataGridHeader()
                    {
                        Name = "Is Site Admin",IsSelected=true,ControlType=SGFieldType.Boolean
                    },
                    new DataGridHeader()
                    {
                        Name = "Site Collection Url",IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "Is Orphan", CanEnable=false,IsSelected=true,ControlType=SGFieldType.Boolean
                    },
                    new DataGridHeader()
                    {
                        Name = "Groups Count"
                    },
                }.OrderBy(s=>s.Name));
            // Returns the defaults followed by the nine sorted user headers.
            return columns;
        }

        /// <summary>
        /// Column set for the activity search grid. Unlike the other builders, it defines no
        /// headers of its own: it reuses the headers from GetActivityReportDefaultColumns.
        /// </summary>
        public static List<DataGridHeader> GetActivitySearchDefaultColumns()
        {
            // The defaults come first, as in the other builders.
            var columns = FillAndGetDefaultValues();
            // The headers from GetActivityReportDefaultColumns are sorted by Name before they are
            // appended, whatever order that method returns them in. This matches the sorted block
            // that every other builder appends.
            columns.AddRange(GetActivityReportDefaultColumns().OrderBy(s => s.Name));
            // Returns the defaults followed by the sorted activity report headers.
            return columns;
        }
        /// <summary>
        /// Column set for the libraries-by-settings grid. It appends twenty-seven headers covering
        /// versioning, approval, check-out and permission flags.
        /// </summary>
        public static List<DataGridHeader> GetLibrariesBySettings()
        {
            // The starting list from FillAndGetDefaultValues receives the sorted settings block at
            // its end.
            var columns = FillAndGetDefaultValues();
            columns.AddRange(
                new List<DataGridHeader>
                {
                    new DataGridHeader()
                    {
                        // Seven headers set CanEnable false: the three title and URL columns, plus
                        // "Content Approval", "Version History", "Management of Content Types" and
                        // "Has Item with Unique Permissions". "List Template" and "Items count"
                        // set only IsSelected true. Sorting example: "Has Item with Unique
                        // Permissions" precedes "Has Unique Permissions" ('I' before 'U'), and
                        // "Last Item Deleted Date" precedes "Last Item Modified Date" ('D' before
                        // 'M').
                        Name = "Web Title",IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "List Title",IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "List Url",IsSelected=true,CanEnable=false
                    },
                    new DataGridHeader()
                    {
                        Name = "List Template",IsSelected=true,ControlType=SGFieldType.Choice
                    },
                    new DataGridHeader()
                    {
                        Name = "Items count",IsSelected=true
                    },
                    new DataGridHeader()
                    {
                        Name = "Content Approval",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Boolean
                    },
                    new DataGridHeader()
                    {
                        Name = "Version History",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Boolean
                    },
                    new DataGridHeader()
                    {
                        Name = "Major and Minor Versions", ControlType=SGFieldType.Boolean
                    },
                    new DataGridHeader()
                    {
                        Name = "Major Version Limit"
                    },
                    new DataGridHeader()
                    {
                        Name = "Major With Minor Versions Limit"
                    },
                    new DataGridHeader()
                    {
                        Name = "Draft Item Security"
                    },
                    new DataGridHeader()
                    {
                        Name = "Require Check Out"
                    },
                    new DataGridHeader()
                    {
                        Name = "Management of Content Types",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Has Item with Unique Permissions",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Last Item Modified Date"
                    },
					new DataGridHeader()
                    {
                        Name = "Has Unique Permissions", ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Description"
                    },
					new DataGridHeader()
                    {
                        Name = "Make New Folder", ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Last Modified"
                    },
					new DataGridHeader()
                    {
                        Name = "Last Item Deleted Date"
                    },
					new DataGridHeader()
                    {
                        Name = "Files Count"
                    },
					new DataGridHeader()
                    {
                        Name = "Total Folders Count"
                    },
					new DataGridHeader()
                    {
                        Name = "Base Type",ControlType=SGFieldType.Choice
                    },
					new DataGridHeader()
                    {
                        Name = "Attachments",ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Hidden",ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Is Application List",ControlType=SGFieldType.Boolean
                    },
					new DataGridHeader()
                    {
                        Name = "Is Catalog",ControlType=SGFieldType.Boolean
                    }
                }.OrderBy(s=>s.Name));
            // Returns the defaults followed by the twenty-seven settings headers in name order.
            return columns;
        }
    }
}
