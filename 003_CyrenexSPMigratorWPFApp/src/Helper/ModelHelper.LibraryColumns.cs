/*
 * Builds the column header lists for one document report grid and four list-and-library report
 * grids. Each public method starts from the list returned by FillAndGetDefaultValues, appends a
 * fixed set of new DataGridHeader objects sorted by Name, and returns that same list. Each header
 * carries three flags: IsSelected, CanEnable, and a ControlType taken from SGFieldType (Lookup,
 * DateTime, Boolean or Size). The bool parameters only change one flag or add one column. The
 * methods share no fields, so they can be called in any order, and every call creates fresh header
 * objects.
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
        /// Create Document Analytics Columns
        /// </summary>
        public static List<DataGridHeader> GetDocumentAnalyticsColumns(bool showLastItemModified)
        {
            // The report columns are appended after whatever this call returns. Those leading
            // entries keep their own order and are not mixed into the alphabetical sort applied
            // below.
            var lstHeaderTemplates = FillAndGetDefaultValues();
            // Only these nine literal headers are sorted, by Name with the default string
            // comparer. ToList turns the sorted sequence into a list before AddRange copies it in.
            // Folder Url is first of the nine and Web Title is last. List Item Title, Item Url,
            // List Title and Web Title are the entries set to IsSelected true with CanEnable
            // false. Folder Url is selected but leaves CanEnable unset. Site Url, Site Id, Item Id
            // and List Url set neither flag.
            lstHeaderTemplates.AddRange(new List<DataGridHeader>
                    {
                        new DataGridHeader(){Name = "List Item Title", IsSelected = true,CanEnable=false},
                        new DataGridHeader(){Name = "Item Url", IsSelected = true,CanEnable=false},
                        new DataGridHeader(){Name = "List Title", IsSelected = true,CanEnable=false},
                        new DataGridHeader(){Name = "Folder Url", IsSelected = true},
                        new DataGridHeader(){Name = "Web Title", IsSelected = true,CanEnable=false},
                        new DataGridHeader(){Name = "Site Url"},
                        new DataGridHeader(){Name = "Site Id"},
                        new DataGridHeader(){Name = "Item Id"},
                        new DataGridHeader(){Name = "List Url"},
                    }.OrderBy(s => s.Name).ToList());
            // The extra column is added after the sort, so it always ends up last, even though
            // alphabetically it would fall among the L names. When showLastItemModified is false,
            // the column is missing from the result altogether rather than being present and
            // unselected.
            if (showLastItemModified)
                lstHeaderTemplates.Add(new DataGridHeader { Name = "Last Item Modified Date", IsSelected = true });

            // Returns the same list object that FillAndGetDefaultValues handed back, now extended
            // by nine or ten headers.
            return lstHeaderTemplates;
        }
        /// <summary>
        /// Create List libraries Columns
        /// </summary>
        public static List<DataGridHeader> GetListLibrariesColumns(bool lastModifiedEnable = false)
        {
            // Fill and Add Column Names
            var lstHeaderTemplates = FillAndGetDefaultValues();

            // This set is the widest of the four list-and-library sets. It is the only one with a
            // Site Url header, which is selected here, and it has a Version History header typed
            // as Boolean. Hidden is also selected here but not in the other three sets. Sorting
            // puts Attachments first among these headers and Web Title last.
            lstHeaderTemplates.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader
                {
                    // Web Title, List Title and List Url are set to IsSelected true with CanEnable
                    // false in all four list-and-library methods. Any new list report should set
                    // the same flags on these three if it is meant to match.
                    Name = "Web Title",IsSelected = true,CanEnable=false
                },
                new DataGridHeader
                {
                    Name = "Site Url", IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "List Title", IsSelected = true,CanEnable=false
                },
                new DataGridHeader
                {
                    Name = "List Url", IsSelected = true,CanEnable=false
                },
                new DataGridHeader
                {
                    Name = "List Template", IsSelected = true , ControlType = SGFieldType.Lookup
                },
                new DataGridHeader
                {
                    Name = "Items count", IsSelected = true
                },
                new DataGridHeader
                {
                    Name = "Last Item Modified Date", IsSelected = true, CanEnable = !lastModifiedEnable, ControlType = SGFieldType.DateTime
                },
                new DataGridHeader
                {
                    Name = "Has Unique Permissions", IsSelected = true, ControlType = SGFieldType.Boolean
                },
                new DataGridHeader
                {
                    Name = "Has Item with Unique Permissions", IsSelected = true, ControlType = SGFieldType.Boolean
                },
                 new DataGridHeader
                {
                    Name = "Created", IsSelected = true, ControlType = SGFieldType.DateTime
                },
                new DataGridHeader
                {
                    Name = "Description"
                },
                new DataGridHeader
                {
                    Name = "Content Approval" , ControlType = SGFieldType.Boolean
                },
                new DataGridHeader
                {
                    Name = "Version History",  ControlType = SGFieldType.Boolean
                },
                new DataGridHeader
                {
                    Name = "Major and Minor Versions", ControlType = SGFieldType.Boolean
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
                    Name = "Require Check Out", ControlType = SGFieldType.Boolean
                },
                 new DataGridHeader
                {
                    Name = "Make New Folder" , ControlType = SGFieldType.Boolean
                },
                 new DataGridHeader
                {
                    Name = "Management of Content Types" , ControlType = SGFieldType.Boolean
                },
                 new DataGridHeader
                {
                    Name = "Last Modified" , ControlType = SGFieldType.DateTime
                },
                 new DataGridHeader
                {
                    Name = "Last Item Deleted Date" , ControlType = SGFieldType.DateTime
                },
                 new DataGridHeader
                {
                    Name = "Files Count"
                },
                 new DataGridHeader
                {
                    Name = "Total Size", ControlType = SGFieldType.Size
                },
                 new DataGridHeader
                {
                    Name = "Total Folders Count"
                },
                  new DataGridHeader
                {
                    Name = "Base Type", ControlType = SGFieldType.Lookup
                },
                new DataGridHeader
                {
                    Name = "Attachments", ControlType = SGFieldType.Boolean
                },
                   new DataGridHeader
                {
                    Name = "Hidden", ControlType = SGFieldType.Boolean, IsSelected = true
                },
                   new DataGridHeader
                {
                    Name = "Is Application List", ControlType = SGFieldType.Boolean
                },
                   new DataGridHeader
                {
                    Name = "Is Catalog" , ControlType = SGFieldType.Boolean
                },
            }.OrderBy(s => s.Name).ToList());

            // lastModifiedEnable reaches this method only through the Last Item Modified Date
            // header, and it is inverted there. With the default false, CanEnable becomes true.
            // Passing true sets CanEnable to false. IsSelected stays true in both cases, and the
            // rest of the list does not change.
            return lstHeaderTemplates;
        }
        /// <summary>
        /// Create list libraries unique columns
        /// </summary>
        public static List<DataGridHeader> GetListLibrariesUniqueColumns(bool hasUniuePermissions)
        {
            // Fill and Add Column Names
            var lstHeaderTemplates = FillAndGetDefaultValues();

            // Same layout as GetListLibrariesColumns, with these differences. There is no Site Url
            // header and no Version History header. Last Item Modified Date is fixed with
            // CanEnable false. Hidden is not selected. hasUniuePermissions is copied directly into
            // CanEnable of "Has Item with Unique Permissions", which stays IsSelected true either
            // way. For example, passing false leaves that column selected with CanEnable false,
            // the same flags as the three title and URL columns.
            lstHeaderTemplates.AddRange(new List<DataGridHeader>
                {
                    new DataGridHeader
                    {
                        // These identity columns are listed in source order, but OrderBy
                        // rearranges them among the others. Their position in this initializer has
                        // no effect on the column order that is returned.
                        Name = "Web Title",IsSelected = true,CanEnable=false
                    },
                    new DataGridHeader
                    {
                        Name = "List Title", IsSelected = true,CanEnable=false
                    },
                    new DataGridHeader
                    {
                        Name = "List Url", IsSelected = true,CanEnable=false
                    },
                    new DataGridHeader
                    {
                        Name = "List Template", IsSelected = true , ControlType = SGFieldType.Lookup
                    },
                    new DataGridHeader
                    {
                        Name = "Items count", IsSelected = true
                    },

                    new DataGridHeader
                    {
                        Name = "Last Item Modified Date", IsSelected = true,CanEnable=false , ControlType = SGFieldType.DateTime
                    },
                    new DataGridHeader
                    {
                        Name = "Has Unique Permissions", IsSelected = true, ControlType = SGFieldType.Boolean
                    },
                    new DataGridHeader
                    {
                        Name = "Has Item with Unique Permissions", CanEnable=hasUniuePermissions, IsSelected = true, ControlType = SGFieldType.Boolean
                    },
                     new DataGridHeader
                    {
                        Name = "Created", IsSelected = true, ControlType = SGFieldType.DateTime
                    },
                    new DataGridHeader
                    {
                        Name = "Description"
                    },
                    new DataGridHeader
                    {
                        Name = "Content Approval" , ControlType = SGFieldType.Boolean
                    },
                    new DataGridHeader
                    {
                        Name = "Major and Minor Versions", ControlType = SGFieldType.Boolean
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
                        Name = "Require Check Out", ControlType = SGFieldType.Boolean
                    },
                     new DataGridHeader
                    {
                        Name = "Make New Folder", ControlType = SGFieldType.Boolean
                    },
                     new DataGridHeader
                    {
                        Name = "Management of Content Types", ControlType = SGFieldType.Boolean
                    },
                     new DataGridHeader
                    {
                        Name = "Last Modified", ControlType = SGFieldType.DateTime
                    },
                     new DataGridHeader
                    {
                        Name = "Last Item Deleted Date", ControlType = SGFieldType.DateTime
                    },
                     new DataGridHeader
                    {
                        Name = "Files Count"
                    },
                     new DataGridHeader
                    {
                        Name = "Total Size", ControlType = SGFieldType.Size
                    },
                     new DataGridHeader
                    {
                        Name = "Total Folders Count"
                    },
                      new DataGridHeader
                    {
                        Name = "Base Type", ControlType = SGFieldType.Lookup
                    },
                    new DataGridHeader
                    {
                        Name = "Attachments", ControlType = SGFieldType.Boolean
                    },
                       new DataGridHeader
                    {
                        Name = "Hidden", ControlType = SGFieldType.Boolean
                    },
                       new DataGridHeader
                    {
                        Name = "Is Application List",  ControlType = SGFieldType.Boolean
                    },
                       new DataGridHeader
                    {
                        Name = "Is Catalog", ControlType = SGFieldType.Boolean
                    },
                }.OrderBy(s => s.Name).ToList());

            // Returns the default entries followed by these 28 sorted headers. Web Title comes
            // last, because with no Version History entry nothing in this set sorts after it.
            return lstHeaderTemplates;
        }
        /// <summary>
        /// Create List Libraries By Size Columns
        /// </summary>
        public static List<DataGridHeader> GetListLibrariesBySizeColumns()
        {
            // Fill and Add Column Names
            var lstHeaderTemplates = FillAndGetDefaultValues();

            // This is a variant without parameters. Compared with GetListLibrariesColumns it has
            // no Site Url header, and Hidden is not selected. Last Item Modified Date is selected
            // with CanEnable left unset. Total Size is the only header here typed as Size, and it
            // is given IsSelected true with CanEnable false, the same flags as the three title and
            // URL columns.
            lstHeaderTemplates.AddRange(new List<DataGridHeader>
                {
                    new DataGridHeader
                    {
                        // Web Title, List Title and List Url again come first in the initializer,
                        // but the sort moves them. List Title and List Url end up next to List
                        // Template, and Web Title goes to the end.
                        Name = "Web Title",IsSelected = true,CanEnable=false
                    },
                    new DataGridHeader
                    {
                        Name = "List Title", IsSelected = true,CanEnable=false
                    },
                    new DataGridHeader
                    {
                        Name = "List Url", IsSelected = true,CanEnable=false
                    },
                    new DataGridHeader
                    {
                        Name = "List Template", IsSelected = true , ControlType = SGFieldType.Lookup
                    },
                    new DataGridHeader
                    {
                        Name = "Items count", IsSelected = true
                    },

                    new DataGridHeader
                    {
                        Name = "Last Item Modified Date", IsSelected = true, ControlType = SGFieldType.DateTime
                    },
                    new DataGridHeader
                    {
                        Name = "Has Unique Permissions", IsSelected = true, ControlType = SGFieldType.Boolean
                    },
                    new DataGridHeader
                    {
                        Name = "Has Item with Unique Permissions", IsSelected = true, ControlType = SGFieldType.Boolean
                    },
                     new DataGridHeader
                    {
                        Name = "Created", IsSelected = true, ControlType = SGFieldType.DateTime
                    },
                    new DataGridHeader
                    {
                        Name = "Description"
                    },
                    new DataGridHeader
                    {
                        Name = "Content Approval" , ControlType = SGFieldType.Boolean
                    },
                    new DataGridHeader
                    {
                        Name = "Version History" , ControlType = SGFieldType.Boolean
                    },
                    new DataGridHeader
                    {
                        Name = "Major and Minor Versions", ControlType = SGFieldType.Boolean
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
                        Name = "Require Check Out", ControlType = SGFieldType.Boolean
                    },
                     new DataGridHeader
                    {
                        Name = "Make New Folder", ControlType = SGFieldType.Boolean
                    },
                     new DataGridHeader
                    {
                        Name = "Management of Content Types", ControlType = SGFieldType.Boolean
                    },
                     new DataGridHeader
                    {
                        Name = "Last Modified", ControlType = SGFieldType.DateTime
                    },
                     new DataGridHeader
                    {
                        Name = "Last Item Deleted Date", ControlType = SGFieldType.DateTime
                    },
                     new DataGridHeader
                    {
                        Name = "Files Count"
                    },
                     new DataGridHeader
                    {
                        Name = "Total Size", IsSelected = true,CanEnable=false, ControlType = SGFieldType.Size
                    },
                     new DataGridHeader
                    {
                        Name = "Total Folders Count"
                    },
                      new DataGridHeader
                    {
                        Name = "Base Type", ControlType = SGFieldType.Lookup
                    },
                    new DataGridHeader
                    {
                        Name = "Attachments", ControlType = SGFieldType.Boolean
                    },
                       new DataGridHeader
                    {
                        Name = "Hidden", ControlType = SGFieldType.Boolean
                    },
                       new DataGridHeader
                    {
                        Name = "Is Application List",  ControlType = SGFieldType.Boolean
                    },
                       new DataGridHeader
                    {
                        Name = "Is Catalog", ControlType = SGFieldType.Boolean
                    },
                }.OrderBy(s => s.Name).ToList());

            // Returns the default entries plus 29 sorted headers. Version History is present here,
            // so it sorts just before Web Title, which is last.
            return lstHeaderTemplates;
        }
        /// <summary>
        /// Create Highest Items Columns
        /// </summary>
        public static List<DataGridHeader> GetListLibrariesHighestItemsColumns()
        {
            // Fill and Add Column Names
            var lstHeaderTemplates = FillAndGetDefaultValues();

            // This is a variant without parameters. Items count is the header given CanEnable
            // false here, alongside the three title and URL columns, and Total Size is back to a
            // plain Size column. Unlike every other set in this class, Content Approval, Version
            // History and Major and Minor Versions have no ControlType here. Like the size
            // variant, it has no Site Url header and leaves Hidden unselected.
            lstHeaderTemplates.AddRange(new List<DataGridHeader>
                {
                    new DataGridHeader
                    {
                        // Web Title, List Title and List Url keep the same IsSelected true,
                        // CanEnable false pairing as in the other three list methods. Only the
                        // Items count entry below adds to that pinned group in this set.
                        Name = "Web Title",IsSelected = true,CanEnable=false
                    },
                    new DataGridHeader
                    {
                        Name = "List Title", IsSelected = true,CanEnable=false
                    },
                    new DataGridHeader
                    {
                        Name = "List Url", IsSelected = true,CanEnable=false
                    },
                    new DataGridHeader
                    {
                        Name = "List Template", IsSelected = true , ControlType = SGFieldType.Lookup
                    },
                    new DataGridHeader
                    {
                        Name = "Items count", IsSelected = true , CanEnable = false
                    },
                    new DataGridHeader
                    {
                        Name = "Last Item Modified Date", IsSelected = true, ControlType = SGFieldType.DateTime
                    },
                    new DataGridHeader
                    {
                        Name = "Has Unique Permissions", IsSelected = true, ControlType = SGFieldType.Boolean
                    },
                    new DataGridHeader
                    {
                        Name = "Has Item with Unique Permissions", IsSelected = true, ControlType = SGFieldType.Boolean
                    },
                     new DataGridHeader
                    {
                        Name = "Created", IsSelected = true, ControlType = SGFieldType.DateTime
                    },
                    new DataGridHeader
                    {
                        Name = "Description"
                    },
                    new DataGridHeader
                    {
                        Name = "Content Approval"
                    },
                    new DataGridHeader
                    {
                        Name = "Version History"
                    },
                    new DataGridHeader
                    {
                        Name = "Major and Minor Versions"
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
                        Name = "Require Check Out", ControlType = SGFieldType.Boolean
                    },
                     new DataGridHeader
                    {
                        Name = "Make New Folder", ControlType = SGFieldType.Boolean
                    },
                     new DataGridHeader
                    {
                        Name = "Management of Content Types", ControlType = SGFieldType.Boolean
                    },
                     new DataGridHeader
                    {
                        Name = "Last Modified", ControlType = SGFieldType.DateTime
                    },
                     new DataGridHeader
                    {
                        Name = "Last Item Deleted Date", ControlType = SGFieldType.DateTime
                    },
                     new DataGridHeader
                    {
                        Name = "Files Count"
                    },
                     new DataGridHeader
                    {
                        Name = "Total Size", ControlType = SGFieldType.Size
                    },
                     new DataGridHeader
                    {
                        Name = "Total Folders Count"
                    },
                      new DataGridHeader
                    {
                        Name = "Base Type", ControlType = SGFieldType.Lookup
                    },
                    new DataGridHeader
                    {
                        Name = "Attachments", ControlType = SGFieldType.Boolean
                    },
                       new DataGridHeader
                    {
                        Name = "Hidden", ControlType = SGFieldType.Boolean
                    },
                       new DataGridHeader
                    {
                        Name = "Is Application List", ControlType = SGFieldType.Boolean
                    },
                       new DataGridHeader
                    {
                        Name = "Is Catalog", ControlType = SGFieldType.Boolean
                    },
                }.OrderBy(s => s.Name).ToList());

            // Returns the default entries followed by the 29 sorted headers. Nothing is appended
            // after the sort, so unlike the document analytics method, no column sits outside
            // alphabetical order.
            return lstHeaderTemplates;
        }
    }
}
