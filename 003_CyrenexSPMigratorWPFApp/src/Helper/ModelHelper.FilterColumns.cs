/*
 * Builds fixed column definitions for five governance grids: sites, webs, lists and libraries,
 * users and groups. Each is a freshly allocated list of DataGridHeader entries. The methods share
 * no state and need no call order, and every call returns a new list, so a caller can change one
 * result's entries or order without affecting another call's result. The site columns are written
 * with positional DataGridHeader constructors. The other four sets use object initializers that
 * set Name, IsSelected, CanEnable, ControlType and, except for webs, ColumnIndex. Any property an
 * entry leaves unset keeps DataGridHeader's default.
 */
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {
        #region Governance Sites Columns

        /// <summary>
        /// Retrieves the columns for the SharePoint site.
        /// </summary>
        /// <returns>A list of DataGridHeader objects representing the columns.</returns>
        private static List<DataGridHeader> GetSiteColumns()
        {
            // The C# compiler picks each entry's DataGridHeader constructor overload from the
            // types of its arguments. The shapes used are: name with an int; name with a bool;
            // name with a bool, a SGFieldType and an int; name with a SGFieldType and an int; and,
            // for "Site Url" alone, name with two bools, a SGFieldType and an int. What each
            // positional bool and int means is set by those constructors, so check their parameter
            // order before editing an entry. Two adjacent bools can be swapped without any compile
            // error. Every int passed here is 0, and "Site Name" and "Primary Admin" pass no int
            // at all.
            return new List<DataGridHeader>()
            {
                new("Site Id",0),
                new("Site Name", true),
                new("Site Url", true, false, SGFieldType.Text, 0),
                new("Last Modified", true, SGFieldType.DateTime, 0),
                new("Last Activity", SGFieldType.DateTime, 0),
                new("Primary Admin", true),
                new("Secondary Admin",0),
                new("Template",true,SGFieldType.Text,0),
                new("Storage", true, SGFieldType.Number, 0),
                new("Storage Used", true, SGFieldType.Number, 0),
                new("Storage Percentage Used", true, SGFieldType.Decimal, 0),
                new("Storage Maximum Level", SGFieldType.Number, 0),
                new("Storage Warning Level", SGFieldType.Number, 0),
                new("Storage Quota Type",0),
                new("Date Created", true, SGFieldType.DateTime, 0),
                new("Created by", true, SGFieldType.Text, 0),
                new("Total Lists", true, SGFieldType.Decimal, 0),
                new("Total Libraries", true, SGFieldType.Decimal, 0),
                new("Direct Sub Webs", SGFieldType.Decimal, 0),
                new("Indirect Sub Webs", SGFieldType.Decimal, 0),
                new("Total Sub Webs", SGFieldType.Decimal, 0),
                new("Depth", SGFieldType.Decimal, 0),
                new("External Sharing", SGFieldType.Boolean, 0),
                new("Content Shared with", true, SGFieldType.String, 0),
                new("Site Defined Content Shared with", SGFieldType.String, 0),
                new("Total Items", SGFieldType.Decimal, 0),
                new("Files Count", SGFieldType.Decimal, 0),
                new("Groups Count", SGFieldType.Decimal, 0),
                new("Users Count", SGFieldType.Decimal, 0),
                new("External Users", SGFieldType.Decimal, 0),
                new("Orphan Users", SGFieldType.Decimal, 0),
                new("Microsoft 365 Group", SGFieldType.Boolean, 0),
                new("Is Read Only", SGFieldType.Boolean, 0),
                new("Allow Designer", SGFieldType.Boolean, 0),
                new("Allow Revert From Template", SGFieldType.Boolean, 0),
                new("Lock Issue", 0),
                new("Lock State", 0),
                new("Files Viewed or Edited", SGFieldType.Decimal, 0),
                new("No of Files", SGFieldType.Decimal, 0),
                new("Page Views", SGFieldType.Decimal, 0),
                new("Page Visits", SGFieldType.Decimal, 0),
                new("Bandwidth", SGFieldType.Decimal, 0),
                new("Discussion Storage", SGFieldType.Number, 0),
                new("Visits", SGFieldType.Decimal, 0),
                new("Hits", SGFieldType.Decimal, 0),
                new("Description", 0),
                new("Hub site", 0),
                new("Is Hub Site", SGFieldType.Boolean, 0),
                new("External user expiration in days", SGFieldType.Decimal, 0),
                new ("Geo Location",0),
                new("Sensitivity Label Id", 0),
                new("Sensitivity Label", 0),
                new("Audit Log Trimming Retention", SGFieldType.Decimal, 0),
                new("External sharing tips enabled", SGFieldType.Boolean, 0),
                new("Share By Email Enabled", SGFieldType.Boolean, 0),
                new("Override Tenant External User Expiration Policy", SGFieldType.Boolean, 0),
                new("Override Tenant Anonymous Link Expiration Policy", SGFieldType.Boolean, 0),
                new("Status", 0),
                new("Language", 0),
                new("Conditional Access Policy", SGFieldType.String, 0)
            };
        }
        #endregion
        #region Governance Webs Columns

        /// <summary>
        /// Retrieves the columns for the Web.
        /// </summary>
        /// <returns>List of DataGridHeader objects representing the columns.</returns>

        private static List<DataGridHeader> GetWebColumns()
        {
            // Unlike the list, user and group column sets, no entry here sets ColumnIndex, so each
            // keeps DataGridHeader's default for it, and list position is the only ordering this
            // method gives. Four entries set IsSelected = true together with CanEnable = false:
            // "Web Title", "Site Url", "Indirect Sub Webs" and "Total Sub Webs". "Total Size" and
            // "Last Modified" set IsSelected = true without touching CanEnable. Every other entry
            // leaves both flags at their defaults. To add a column, append or insert an
            // initializer, and set only the properties that must differ from those defaults.
            return new List<DataGridHeader>()
            {
                new DataGridHeader()
                {
                    // Entries that name no ControlType, such as this one, "Web Template", "Welcome
                    // Page" or "No Crawl", keep DataGridHeader's default field type. Only the
                    // entries that assign a SGFieldType differ from it. Each method defines its
                    // own entries, so the same column name can carry different settings in
                    // different sets. For example, "Language" is SGFieldType.Decimal here, but the
                    // site set builds it from a name and 0 alone. A change to one set's column has
                    // to be repeated by hand in any other set that should match.
                    Name = "Web Title",
                    IsSelected = true,
                    CanEnable = false,
                },
                new DataGridHeader()
                {
                    Name = "Site Collection Url",
                },
                new DataGridHeader()
                {
                    Name = "Site Url",
                    IsSelected = true,
                    CanEnable = false,
                },
                  new DataGridHeader()
                {
                    Name = "Total Size",
                    ControlType = SGFieldType.Number,
                    IsSelected = true
                },
                new DataGridHeader()
                {
                    Name = "Site Id",
                },
                new DataGridHeader()
                {
                    Name = "Web Id",
                },
                new DataGridHeader()
                {
                    Name = "Members Can Share",
                    ControlType = SGFieldType.Boolean,
                },
                new DataGridHeader()
                {
                    Name = "Web Template",
                },
                new DataGridHeader()
                {
                    Name = "Language",
                    ControlType = SGFieldType.Decimal,
                },
                new DataGridHeader()
                {
                    Name = "Last Item Modified Date",
                    ControlType = SGFieldType.DateTime,
                },
                new DataGridHeader()
                {
                    Name = "Created by",
                },
                new DataGridHeader()
                {
                    Name = "Created",
                    ControlType = SGFieldType.DateTime,
                },
                new DataGridHeader()
                {
                    Name = "Last Modified",
                    IsSelected = true,
                    ControlType = SGFieldType.DateTime,
                },
                new DataGridHeader()
                {
                    Name = "Files Count",
                    ControlType = SGFieldType.Decimal,
                },
                new DataGridHeader()
                {
                    Name = "Total File Stream Size",
                    ControlType = SGFieldType.Number
                },
                new DataGridHeader()
                {
                    Name = "Description",
                },
                new DataGridHeader()
                {
                    Name = "Total Lists",
                    ControlType = SGFieldType.Decimal,
                },
                new DataGridHeader()
                {
                    Name = "Total Libraries",
                    ControlType = SGFieldType.Decimal,
                },
                new DataGridHeader()
                {
                    Name = "Total Items",
                    ControlType = SGFieldType.Decimal,
                },
                new DataGridHeader()
                {
                    Name = "Direct Sub Webs",
                    ControlType = SGFieldType.Decimal,
                },
                new DataGridHeader()
                {
                    Name = "Indirect Sub Webs",
                    ControlType = SGFieldType.Decimal,
                    IsSelected = true,
                    CanEnable = false,
                },
                new DataGridHeader()
                {
                    Name = "Total Sub Webs",
                    ControlType = SGFieldType.Decimal,
                    IsSelected = true,
                    CanEnable = false,
                },
                new DataGridHeader()
                {
                    Name = "Depth",
                    ControlType = SGFieldType.Decimal,
                },
                new DataGridHeader()
                {
                    Name = "Has Unique Permissions",
                    ControlType = SGFieldType.Boolean,
                },
                new DataGridHeader()
                {
                    Name = "Recycle Bin Enabled",
                    ControlType = SGFieldType.Boolean,
                },
                new DataGridHeader()
                {
                    Name = "Syndication Enabled",
                    ControlType = SGFieldType.Boolean,
                },
                new DataGridHeader()
                {
                    Name = "Allow RSS feeds",
                    ControlType = SGFieldType.Boolean,
                },
                new DataGridHeader()
                {
                    Name = "Quick Launch",
                    ControlType = SGFieldType.Boolean,
                },
                new DataGridHeader()
                {
                    Name = "Tree View",
                    ControlType = SGFieldType.Boolean,
                },
                new DataGridHeader()
                {
                    Name = "Welcome Page",
                },
                new DataGridHeader()
                {
                    Name = "Master Page",
                },
                new DataGridHeader()
                {
                    Name = "Site Logo Url",
                },
                new DataGridHeader()
                {
                    Name = "Configuration",
                },
                new DataGridHeader()
                {
                    Name = "No Crawl",
                },
                new DataGridHeader()
                {
                    Name = "Minimal Download",
                    ControlType = SGFieldType.Boolean,
                },
                new DataGridHeader()
                {
                    Name = "Overwrite Translations On Change",
                    ControlType = SGFieldType.Boolean,
                },
                new DataGridHeader()
                {
                    Name = "Is Homepage Modernized",
                    ControlType = SGFieldType.Boolean,
                },
            };
        }

        #endregion

        #region Governance List/Library Columns

        /// <summary>
        /// Retrieves the default columns for a ListLibrary.
        /// </summary>
        /// <returns>A list of DataGridHeader objects representing the default columns.</returns>
        private static List<DataGridHeader> GetListLibraryDefaultColumns()
        {
            // Each entry's ColumnIndex equals its position in the list, running from 0 for "List
            // Id" to 45 for "Description" across 46 entries. Keeping that match means renumbering
            // every later entry whenever one is inserted, removed or moved. For example, a new
            // column placed after "Web Title" (6) would take 7 and push "Site Url" and everything
            // after it from 7–45 to 8–46. Appending after "Description" needs only the next
            // number, 46.
            return new List<DataGridHeader>()
            {
                new DataGridHeader()
                {
                    // "List Title" and "List Url" are the only entries here that set IsSelected =
                    // true together with CanEnable = false. "Web Title", "List Template", "Created
                    // by", "Items count" and "Hidden" set IsSelected = true alone. The rest, this
                    // "List Id" entry included, leave both flags at their defaults. "Major Version
                    // Limit", "Major With Minor Versions Limit" and "Description" assign no
                    // ControlType, so they keep the default field type. Every other entry below
                    // "Site Url" names a SGFieldType explicitly.
                    Name = "List Id",
                    ColumnIndex = 0,
                },
                new DataGridHeader()
                {
                    Name = "List Title",
                    IsSelected = true,
                    CanEnable = false,
                    ColumnIndex = 1,
                },
                new DataGridHeader()
                {
                    Name = "List Url",
                    IsSelected = true,
                    CanEnable = false,
                    ColumnIndex = 2,
                },
                new DataGridHeader()
                {
                    Name = "Site Id",
                    ColumnIndex = 3,
                },
                new DataGridHeader()
                {
                    Name = "Site Collection Url",
                    ColumnIndex = 4,
                },
                new DataGridHeader()
                {
                    Name = "Web Id",
                    ColumnIndex = 5,
                },
                new DataGridHeader()
                {
                    Name = "Web Title",
                    IsSelected = true,
                    ColumnIndex = 6,
                },
                new DataGridHeader()
                {
                    Name = "Site Url",
                    ColumnIndex = 7,
                },
                new DataGridHeader()
                {
                    Name = "Base Type",
                    ControlType = SGFieldType.String,
                    ColumnIndex = 8,
                },
                new DataGridHeader()
                {
                    Name = "List Template",
                    IsSelected = true,
                    ControlType = SGFieldType.String,
                    ColumnIndex = 9,
                },
                new DataGridHeader()
                {
                    Name = "Created by",
                    IsSelected = true,
                    ColumnIndex = 10,
                },
                new DataGridHeader()
                {
                    Name = "Has Unique Permissions",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 11,
                },
                new DataGridHeader()
                {
                    Name = "Has Item with Unique Permissions",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 12,
                },
                new DataGridHeader()
                {
                    Name = "Items count",
                    IsSelected = true,
                    ControlType = SGFieldType.Decimal,
                    ColumnIndex = 13,
                },
                new DataGridHeader()
                {
                    Name = "Unique Item Count",
                    ControlType = SGFieldType.Decimal,
                    ColumnIndex = 14,
                },
                new DataGridHeader()
                {
                    Name = "Files Count",
                    ControlType = SGFieldType.Decimal,
                    ColumnIndex = 15,
                },
                new DataGridHeader()
                {
                    Name = "Total Folders Count",
                    ControlType = SGFieldType.Decimal,
                    ColumnIndex = 16,
                },
                new DataGridHeader()
                {
                    Name = "Total Size",
                    ControlType = SGFieldType.Number,
                    ColumnIndex = 17,
                },
                new DataGridHeader()
                {
                    Name = "Total File Stream Size",
                    ControlType = SGFieldType.Number,
                    ColumnIndex = 18,
                },
                new DataGridHeader()
                {
                    Name = "Created",
                    ControlType = SGFieldType.DateTime,
                    ColumnIndex = 19,
                },
                new DataGridHeader()
                {
                    Name = "Last Modified",
                    ControlType = SGFieldType.DateTime,
                    ColumnIndex = 20,
                },
                new DataGridHeader()
                {
                    Name = "Last Item Modified Date",
                    ControlType = SGFieldType.DateTime,
                    ColumnIndex = 21,
                },
                new DataGridHeader()
                {
                    Name = "Last Item Deleted Date",
                    ControlType = SGFieldType.DateTime,
                    ColumnIndex = 22,
                },
                new DataGridHeader()
                {
                    Name = "Content Approval",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 23,
                },
                new DataGridHeader()
                {
                    Name = "Version History",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 24,
                },
                new DataGridHeader()
                {
                    Name = "Major and Minor Versions",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 25,
                },
                new DataGridHeader()
                {
                    Name = "Major Version Limit",
                    ColumnIndex = 26,
                },
                new DataGridHeader()
                {
                    Name = "Major With Minor Versions Limit",
                    ColumnIndex = 27,
                },
                new DataGridHeader()
                {
                    Name = "Draft Item Security",
                    ColumnIndex = 28,
                    ControlType = SGFieldType.String
                },
                new DataGridHeader()
                {
                    Name = "Require Check Out",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 29,
                },
                new DataGridHeader()
                {
                    Name = "Make New Folder",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 30,
                },
                new DataGridHeader()
                {
                    Name = "Management of Content Types",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 31,
                },
                new DataGridHeader()
                {
                    Name = "Attachments",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 32,
                },
                new DataGridHeader()
                {
                    Name = "Hidden",
                    ControlType = SGFieldType.Boolean,
                    IsSelected = true,
                    ColumnIndex = 33,
                },
                new DataGridHeader()
                {
                    Name = "Is Application List",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 34,
                },
                new DataGridHeader()
                {
                    Name = "Is Catalog",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 35,
                },
                new DataGridHeader()
                {
                    Name = "On Quick Launch",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 36,
                },
                new DataGridHeader()
                {
                    Name = "Has External Data Source",
                    ControlType = SGFieldType.Boolean,
                     ColumnIndex = 37,
                },
                new DataGridHeader()
                {
                    Name = "Is Private",
                    ControlType = SGFieldType.Boolean,
                     ColumnIndex = 38,
                },
                new DataGridHeader()
                {
                    Name = "Enable Assign To Email",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 39,
                },
                new DataGridHeader()
                {
                    Name = "Is Enterprise Gallery Library",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 40,
                },
                new DataGridHeader()
                {
                    Name = "Read Security",
                    ControlType = SGFieldType.Decimal,
                    ColumnIndex = 41,
                },
                new DataGridHeader()
                {
                    Name = "Write Security",
                    ControlType = SGFieldType.Decimal,
                    ColumnIndex = 42,
                },
                new DataGridHeader()
                {
                    Name = "Page Render Type",
                    ControlType = SGFieldType.String,
                    ColumnIndex = 43,
                },
                new DataGridHeader()
                {
                    Name = "Allow Deletion",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 44,
                },
                new DataGridHeader()
                {
                    Name = "Description",
                    ColumnIndex = 45,
                },
            };
        }
        #endregion

        #region Governance Users Columns
        /// <summary>
        /// Retrieves the columns for the Governance users.
        /// </summary>
        /// <returns>A list of DataGridHeader objects representing the columns.</returns>
        private static List<DataGridHeader> GetUserColumns()
        {
            // ColumnIndex again tracks position, running from 0 to 10 across the 11 user entries.
            // Inserting or reordering a column means renumbering the entries after it to keep the
            // two in step. For example, a column added between "Login Name" (3) and "Principal
            // type" (4) would take 4 and shift "Principal type" through "Groups Count" to 5–11.
            return new List<DataGridHeader>()
            {
                new DataGridHeader()
                {
                    // "Name", "Email" and "Site Collection Url" set IsSelected = true together
                    // with CanEnable = false. "Principal type", "Is Site Admin", "Guest", "Is
                    // Orphan" and "Is Primary Site Admin" set IsSelected = true alone. This "Id"
                    // entry, "Login Name" and "Groups Count" leave both flags at their defaults.
                    // "Id", "Name", "Email", "Login Name" and "Site Collection Url" assign no
                    // ControlType and keep the default field type. The rest use String, Boolean or
                    // Decimal as written.
                    Name = "Id",
                    ColumnIndex = 0,
                },
                new DataGridHeader()
                {
                    Name = "Name",
                    IsSelected = true,
                    CanEnable = false,
                    ColumnIndex = 1,
                },
                new DataGridHeader()
                {
                     Name = "Email",
                     IsSelected = true,
                    CanEnable = false,
                    ColumnIndex = 2,
                },
                new DataGridHeader()
                {
                    Name = "Login Name",
                    ColumnIndex = 3,
                },

                 new DataGridHeader()
                {
                   Name = "Principal type",
                   IsSelected = true,
                   ControlType = SGFieldType.String,
                   ColumnIndex = 4,
                },
                 new DataGridHeader()
                {
                   Name = "Is Site Admin",
                   IsSelected = true,
                   ControlType = SGFieldType.Boolean,
                   ColumnIndex = 5,
                },
                 new DataGridHeader()
                {
                   Name = "Guest",
                   IsSelected = true,
                   ControlType = SGFieldType.Boolean,
                   ColumnIndex = 6,
                },
                   new DataGridHeader()
                {
                   Name = "Is Orphan",
                   IsSelected = true,
                   ControlType = SGFieldType.Boolean,
                   ColumnIndex = 7,
                },
                  new DataGridHeader()
                  {
                      Name = "Site Collection Url",
                      IsSelected = true,
                      CanEnable = false,
                       ColumnIndex = 8,
                  },
                  new DataGridHeader()
                  {
                      Name = "Is Primary Site Admin",
                      IsSelected = true,
                      ControlType = SGFieldType.Boolean,
                       ColumnIndex = 9,
                  },
                   new DataGridHeader()
                   {
                       Name = "Groups Count",
                       ControlType = SGFieldType.Decimal,
                        ColumnIndex = 10,
                   },
            };
        }
        #endregion

        #region Governance Groups Columns

        /// <summary>
        /// Retrieves the columns for the Governance groups.
        /// </summary>
        /// <returns>A list of DataGridHeader objects representing the columns.</returns>
        private static List<DataGridHeader> GetGroupColumns()
        {
            // ColumnIndex runs from 0 to 14 in step with list position across the 15 group
            // entries. Any insertion or reorder needs the later entries renumbered to keep that
            // match. Four entries set IsSelected = true together with CanEnable = false: "Name",
            // "Users Count", "Owner" and "Site Collection Url". "Description" sets IsSelected =
            // true alone, and every other entry leaves both flags at their defaults.
            return new List<DataGridHeader>()
            {
                new DataGridHeader()
                {
                    // "Users Count" is the only entry here typed SGFieldType.Decimal. "Id",
                    // "Name", "Login Name", "Description", "Owner", "Site Collection Url" and
                    // "Request To Join Leave Email Setting" assign no ControlType and keep
                    // DataGridHeader's default. Every remaining entry is SGFieldType.Boolean. When
                    // adding a yes/no column, set ControlType explicitly, as those entries do, or
                    // it falls back to the default type.
                    Name = "Id",
                    ColumnIndex = 0,
                },
                new DataGridHeader()
                {
                    Name = "Name",
                    IsSelected = true,
                    CanEnable = false,
                    ColumnIndex = 1,
                },
                new DataGridHeader()
                {
                    Name = "Login Name",
                    ColumnIndex = 2,
                },
                new DataGridHeader()
                {
                    Name = "Description",
                    IsSelected = true,
                    ColumnIndex = 3,
                },
                new DataGridHeader()
                {
                    Name = "Users Count",
                    IsSelected = true,
                    CanEnable = false,
                    ControlType = SGFieldType.Decimal,
                    ColumnIndex = 4,
                },
                new DataGridHeader()
                {
                    Name = "Owner",
                    IsSelected = true,
                    CanEnable = false,
                    ColumnIndex = 5,
                },
                new DataGridHeader()
                {
                   Name = "Site Collection Url",
                   IsSelected = true,
                   CanEnable = false,
                    ColumnIndex = 6,
                },
                new DataGridHeader()
                {
                   Name = "Allow Members Edit Membership",
                   ControlType = SGFieldType.Boolean,
                    ColumnIndex = 7,
                },
                new DataGridHeader()
                {
                   Name = "Allow Request To Join Leave",
                   ControlType = SGFieldType.Boolean,
                   ColumnIndex = 8,
                },
                new DataGridHeader()
                {
                    Name = "Allow Accept Request To Join Leave",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 9,
                },
                new DataGridHeader()
                {
                    Name = "Only Allow Members View Membership",
                    ControlType = SGFieldType.Boolean,
                    ColumnIndex = 10,
                },
                new DataGridHeader()
                {
                   Name = "Request To Join Leave Email Setting",
                   ColumnIndex = 11,
                },
                new DataGridHeader()
                {
                   Name = "Has Highest Privileges",
                   ControlType = SGFieldType.Boolean,
                   ColumnIndex = 12,
                },
                new DataGridHeader()
                {
                   Name = "Contains External Users",
                   ControlType = SGFieldType.Boolean,
                    ColumnIndex = 13,
                },
                new DataGridHeader()
                {
                   Name = "Is Owner Orphan",
                   ControlType = SGFieldType.Boolean,
                   ColumnIndex = 14,
                },
            };
        }
        #endregion
    }
}
