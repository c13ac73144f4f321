/*
 * Builds the column definitions for the data grids and maps raw chart values to display labels.
 * Each column builder calls FillAndGetDefaultValues, appends its own DataGridHeader entries sorted
 * by Name, and returns the combined list. The headers returned by FillAndGetDefaultValues
 * therefore keep their order at the front, and the added columns follow alphabetically.
 * PrepareControlType resolves a column's SGFieldType by looking its name up in the
 * GetAllControlTypes list, not in the list of the grid that shows the column. PrepareNameByType
 * works apart from the column lists: it turns one ActivityInfo value into a label chosen by the
 * field name.
 */
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SKGovernance.Services.AuditManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {
        /// <summary>
        /// Returns the widest set of site columns, and PrepareControlType uses it as the lookup
        /// table for field types. Some ControlType values here differ from the per-grid builders
        /// below. For example, "Storage Percentage Used" and "Direct Sub Webs" are NumberColor here
        /// but have no ControlType in GetSiteDefaultColumns. A type looked up by name therefore
        /// follows this list, not the one the grid was built from.
        /// </summary>
        public static List<DataGridHeader> GetAllControlTypes()
        {
            // The headers returned here go before the sorted additions and are not themselves
            // re-sorted.
            var datagridHeader = FillAndGetDefaultValues();

            // The order inside this initializer does not matter, because the entries are sorted
            // before they are appended. Every entry here with CanEnable = false also sets
            // IsSelected = true. Entries that leave out ControlType, IsSelected or CanEnable keep
            // the defaults set by DataGridHeader.
            var columnAdditional = new List<DataGridHeader>
            {
                new DataGridHeader { Name = "Site Id" },
                new DataGridHeader { Name = "Site Name", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Site Url", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Last Modified", IsSelected = true, CanEnable = false, ControlType = SGFieldType.DateTime},
                new DataGridHeader { Name = "Activity Date", IsSelected = true, CanEnable = false, ControlType = SGFieldType.DateTime},
                new DataGridHeader { Name = "Last Activity", ControlType = SGFieldType.DateTime },
                new DataGridHeader { Name = "Primary Admin", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Template", IsSelected = true},
                new DataGridHeader { Name = "Storage Used", ControlType = SGFieldType.Storage, IsSelected = true },
                new DataGridHeader { Name = "Storage", ControlType = SGFieldType.Storage, IsSelected = true},
                new DataGridHeader { Name = "Storage Percentage Used", IsSelected = true, ControlType = SGFieldType.NumberColor },
                new DataGridHeader { Name = "Storage Maximum Level", ControlType = SGFieldType.Storage },
                new DataGridHeader { Name = "Storage Warning Level", ControlType = SGFieldType.Storage },
                new DataGridHeader { Name = "Storage Quota Type" },
                new DataGridHeader { Name = "Date Created", IsSelected = true, ControlType = SGFieldType.DateTime},
                new DataGridHeader { Name = "Created by", IsSelected = true },
                new DataGridHeader { Name = "Total Lists", IsSelected = true, ControlType = SGFieldType.NumberColor  },
                new DataGridHeader { Name = "Total Libraries", IsSelected = true, ControlType = SGFieldType.NumberColor  },
                new DataGridHeader { Name = "Direct Sub Webs", ControlType = SGFieldType.NumberColor  },
                new DataGridHeader { Name = "Indirect Sub Webs", ControlType = SGFieldType.NumberColor  },
                new DataGridHeader { Name = "Depth", ControlType = SGFieldType.NumberColor  },
                new DataGridHeader { Name = "External Sharing", ControlType = SGFieldType.YesNoColor, IsSelected = true},
                new DataGridHeader { Name = "Content Shared with", IsSelected = true, ControlType = SGFieldType.Users },
                new DataGridHeader { Name = "Secondary Admin" },
                new DataGridHeader { Name = "Total Items", ControlType = SGFieldType.NumberColor  },
                new DataGridHeader { Name = "Total Files", ControlType = SGFieldType.NumberColor  },
                new DataGridHeader { Name = "Microsoft 365 Group", ControlType = SGFieldType.YesNoColor },
                new DataGridHeader { Name = "Files Viewed or Edited" },
                new DataGridHeader { Name = "Page Views", ControlType = SGFieldType.NumberColor  },
                new DataGridHeader { Name = "Page Visits", ControlType = SGFieldType.NumberColor  },
                new DataGridHeader { Name = "Description" },
                new DataGridHeader { Name = "Hub site" },
                new DataGridHeader { Name = "Is Hub Site", ControlType = SGFieldType.YesNoColor  },
                new DataGridHeader { Name = "External user expiration in days", ControlType = SGFieldType.NumberColor  },
                new DataGridHeader { Name = "External sharing tips enabled", ControlType = SGFieldType.YesNoColor },
                new DataGridHeader { Name = "Is Read Only", ControlType = SGFieldType.YesNoColor  },
                new DataGridHeader { Name = "Disable flows", ControlType = SGFieldType.YesNoColor  }
            };
            // OrderBy is a stable sort using the default string comparer, so "Activity Date" lands
            // before "Content Shared with", which lands before "Date Created". Names are not
            // de-duplicated. If the default list already holds a header with one of these names,
            // both entries remain. In that case the default entry comes first, so
            // PrepareControlType's first-match lookup picks the default entry.
            datagridHeader.AddRange(columnAdditional.OrderBy(s => s.Name));
            return datagridHeader;
        }

        /// <summary>
        /// Rebuilds the whole GetAllControlTypes list on every call, so calling it once per column
        /// in a loop repeats that work each time. For example, "Storage Used" yields
        /// SGFieldType.Storage and "Depth" yields NumberColor.
        /// </summary>
        public static SGFieldType PrepareControlType(string name)
        {
            var allControlTypes = GetAllControlTypes();

            // The ?. turns a missing match into null, and ?? then replaces null with
            // SGFieldType.Manual. A name that matches no header therefore yields Manual rather
            // than throwing. When two headers share a name, the first one in list order decides
            // the result.
            return allControlTypes.FirstOrDefault(s => s.Name.EqualInvariant(name))?.ControlType ?? SGFieldType.Manual;
        }

        /// <summary>
        /// Chooses a label from two inputs: the value's own ControlType, which is the ControlType
        /// enum and not SGFieldType, and the axis field name xName. Date values depend only on the
        /// aggregate. All other values are translated by field name, and any name not listed falls
        /// through to the raw XValue.
        /// </summary>
        public static string PrepareNameByType(ActivityInfo s, string xAggregate, string xName)
        {

            switch (s.ControlType)
            {
                case ControlType.DateTime:
                    // xAggregate is compared with the text of DateAggregate.Auto, so callers pass
                    // the enum member's name as a string. When it equals "Auto" the method returns
                    // null. Any other aggregate string returns XValue unchanged.
                    return xAggregate == DateAggregate.Auto.ToString() ? null : s.XValue;
                default:
                    // A switch on a string matches exactly and is case-sensitive. A caller passing
                    // "activity" or "guest" gets no translation and receives the raw XValue from
                    // the final return.
                    switch (xName)
                    {
                        case "Activity":
                            // "Others" is passed through as is and is never converted to an enum.
                            // Any other value is converted to an AuditOperation by
                            // SKHelper.GetDefaultValueOfType, and that member's description
                            // becomes the label.
                            return s.XValue == "Others" ? "Others" : SKHelper.GetEnumDescription(SKHelper.GetDefaultValueOfType<AuditOperation>(s.XValue));
                        case "Guest":
                        case "Is Site Admin":
                        case "Is Orphan":
                        case "Allow Request To Join Leave":
                        case "Allow Accept Request To Join Leave":
                            // Only the exact string "0" maps to "No". Every other value, including
                            // "1", an empty string or null, maps to "Yes", because the equality
                            // test is simply false for those.
                            return s.XValue == "0" ? "No" : "Yes";
                        case "Allow Members Edit Membership":
                            // Uses the same "0"-versus-anything-else test as the yes/no fields,
                            // but with membership-specific wording. For example, "0" gives "Group
                            // Owner" and "1" gives "Group Members".
                            return s.XValue == "0" ? "Group Owner" : "Group Members";
                        case "Only Allow Members View Membership":
                            // For example, "0" gives "Everyone", and any other value, such as "1",
                            // gives "Group Members".
                            return s.XValue == "0" ? "Everyone" : "Group Members";
                        case "List Template":
                            // Works like the "Activity" case but converts the value through
                            // ListTemplateType. "Others" again bypasses the conversion.
                            return s.XValue == "Others" ? "Others" : SKHelper.GetEnumDescription(SKHelper.GetDefaultValueOfType<ListTemplateType>(s.XValue));
                        case "Record type":
                            // Works like the "Activity" case but converts the value through
                            // AuditReportType.
                            return s.XValue == "Others" ? "Others" : SKHelper.GetEnumDescription(SKHelper.GetDefaultValueOfType<AuditReportType>(s.XValue));
                    }
                    // Reached for date-typed values only through the DateTime case above. Here it
                    // covers every non-date value whose xName is not one of the listed cases.
                    return s.XValue;
            }
        }

        /// <summary>
        /// Builds the site grid's columns. Compared with GetAllControlTypes, it adds "Files",
        /// leaves out the activity, hub and sharing-setting columns, and gives no ControlType to
        /// "Storage Percentage Used", "Direct Sub Webs", "Indirect Sub Webs", "Depth", "Page Views"
        /// or "Page Visits".
        /// </summary>
        public static List<DataGridHeader> GetSiteDefaultColumns()
        {
            var datagridHeader = FillAndGetDefaultValues();

            var columnAdditional = new List<DataGridHeader>
            {
                new DataGridHeader { Name = "Site Name", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Site Url", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Last Modified", IsSelected = true, CanEnable = false, ControlType = SGFieldType.DateTime},
                new DataGridHeader { Name = "Primary Admin", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Template", IsSelected = true},
                new DataGridHeader { Name = "Storage Used", ControlType = SGFieldType.Storage, IsSelected = true },
                new DataGridHeader { Name = "Storage", ControlType = SGFieldType.Storage, IsSelected = true},
                new DataGridHeader { Name = "Storage Percentage Used", IsSelected = true},
                new DataGridHeader { Name = "Storage Maximum Level", ControlType = SGFieldType.Storage },
                new DataGridHeader { Name = "Storage Warning Level", ControlType = SGFieldType.Storage},
                new DataGridHeader { Name = "Storage Quota Type" },
                new DataGridHeader { Name = "Date Created", IsSelected = true, ControlType = SGFieldType.DateTime},
                new DataGridHeader { Name = "Created by", IsSelected = true },
                new DataGridHeader { Name = "Total Lists", IsSelected = true, ControlType = SGFieldType.NumberColor},
                new DataGridHeader { Name = "Total Libraries", IsSelected = true, ControlType = SGFieldType.NumberColor},
                new DataGridHeader { Name = "Direct Sub Webs" },
                new DataGridHeader { Name = "Indirect Sub Webs" },
                new DataGridHeader { Name = "Depth" },
                new DataGridHeader { Name = "External Sharing", ControlType = SGFieldType.YesNoColor, IsSelected = true},
                new DataGridHeader { Name = "Content Shared with", IsSelected = true, ControlType = SGFieldType.Users},
                new DataGridHeader { Name = "Site Id" },
                new DataGridHeader { Name = "Secondary Admin" },
                new DataGridHeader { Name = "Total Items", ControlType = SGFieldType.NumberColor },
                new DataGridHeader { Name = "Total Files", ControlType = SGFieldType.NumberColor },
                new DataGridHeader { Name = "Microsoft 365 Group", ControlType = SGFieldType.YesNoColor },
                new DataGridHeader { Name = "Files Viewed or Edited" },
                new DataGridHeader { Name = "Page Views" },
                new DataGridHeader { Name = "Page Visits" },
                new DataGridHeader { Name = "Files" },
                new DataGridHeader { Name = "Description" }
            };
            // The same stable, name-ordered append as in GetAllControlTypes. The headers from
            // FillAndGetDefaultValues stay ahead of these.
            datagridHeader.AddRange(columnAdditional.OrderBy(s => s.Name));
            return datagridHeader;
        }

        /// <summary>
        /// A variant of the site columns for the statistics grid. It uses "Files Count" where the
        /// other site builders use "Total Files". It also leaves the counts "Total Lists", "Total
        /// Libraries" and "Total Items" without a ControlType. Note that PrepareControlType("Files
        /// Count") finds no entry in GetAllControlTypes, so unless FillAndGetDefaultValues supplies
        /// one it returns Manual.
        /// </summary>
        public static List<DataGridHeader> GetSitesStatisticsColumns()
        {
            var datagridHeader = FillAndGetDefaultValues();

            var columnAdditional = new List<DataGridHeader>
            {
                new DataGridHeader { Name = "Site Name", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Site Url", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Last Modified", IsSelected = true, CanEnable = false, ControlType = SGFieldType.DateTime},
                new DataGridHeader { Name = "Primary Admin", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Template", IsSelected = true},
                new DataGridHeader { Name = "Storage Used", ControlType = SGFieldType.Storage ,IsSelected = true},
                new DataGridHeader { Name = "Storage", ControlType = SGFieldType.Storage, IsSelected = true},
                new DataGridHeader { Name = "Storage Percentage Used", IsSelected = true},
                new DataGridHeader { Name = "Storage Maximum Level", ControlType = SGFieldType.Storage  },
                new DataGridHeader { Name = "Storage Warning Level", ControlType = SGFieldType.Storage },
                new DataGridHeader { Name = "Storage Quota Type" },
                new DataGridHeader { Name = "Date Created", IsSelected = true, ControlType = SGFieldType.DateTime},
                new DataGridHeader { Name = "Created by", IsSelected = true },
                new DataGridHeader { Name = "Total Lists", IsSelected = true },
                new DataGridHeader { Name = "Total Libraries", IsSelected = true },
                new DataGridHeader { Name = "Direct Sub Webs" },
                new DataGridHeader { Name = "Indirect Sub Webs" },
                new DataGridHeader { Name = "Depth" },
                new DataGridHeader { Name = "External Sharing", ControlType = SGFieldType.YesNoColor, IsSelected = true},
                new DataGridHeader { Name = "Content Shared with", IsSelected = true, ControlType = SGFieldType.Users},
                new DataGridHeader { Name = "Site Id" },
                new DataGridHeader { Name = "Secondary Admin" },
                new DataGridHeader { Name = "Total Items" },
                new DataGridHeader { Name = "Files Count" },
                new DataGridHeader { Name = "Microsoft 365 Group", ControlType = SGFieldType.YesNoColor },
                new DataGridHeader { Name = "Files Viewed or Edited" },
                new DataGridHeader { Name = "Page Views" },
                new DataGridHeader { Name = "Page Visits" },
                new DataGridHeader { Name = "Description" }
            };
            datagridHeader.AddRange(columnAdditional.OrderBy(s => s.Name));
            return datagridHeader;
        }

        /// <summary>
        /// The site columns plus "Is Active", a YesNoColor column selected from the start. Unlike
        /// the other site builders, "Primary Admin" here does not set CanEnable = false, so it
        /// takes the DataGridHeader default.
        /// </summary>
        public static List<DataGridHeader> GetActiveInactiveSitesColumns()
        {
            var datagridHeader = FillAndGetDefaultValues();

            var columnAdditional = new List<DataGridHeader>
            {
                new DataGridHeader { Name = "Site Name", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Site Url", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Last Modified", IsSelected = true, CanEnable = false, ControlType = SGFieldType.DateTime},
                new DataGridHeader { Name = "Is Active", CanEnable = true, ControlType = SGFieldType.YesNoColor, IsSelected = true },
                new DataGridHeader { Name = "Primary Admin", IsSelected = true },
                new DataGridHeader { Name = "Template", IsSelected = true},
                new DataGridHeader { Name = "Storage Used", ControlType = SGFieldType.Storage, IsSelected = true },
                new DataGridHeader { Name = "Storage", ControlType = SGFieldType.Storage, IsSelected = true},
                new DataGridHeader { Name = "Storage Percentage Used", IsSelected = true},
                new DataGridHeader { Name = "Storage Maximum Level", ControlType = SGFieldType.Storage  },
                new DataGridHeader { Name = "Storage Warning Level", ControlType = SGFieldType.Storage },
                new DataGridHeader { Name = "Storage Quota Type" },
                new DataGridHeader { Name = "Date Created", IsSelected = true, ControlType = SGFieldType.DateTime},
                new DataGridHeader { Name = "Created by", IsSelected = true },
                new DataGridHeader { Name = "Total Lists", IsSelected = true },
                new DataGridHeader { Name = "Total Libraries", IsSelected = true },
                new DataGridHeader { Name = "Direct Sub Webs" },
                new DataGridHeader { Name = "Indirect Sub Webs" },
                new DataGridHeader { Name = "Depth" },
                new DataGridHeader { Name = "External Sharing", ControlType = SGFieldType.YesNoColor, IsSelected = true},
                new DataGridHeader { Name = "Content Shared with", IsSelected = true, ControlType = SGFieldType.Users},
                new DataGridHeader { Name = "Site Id" },
                new DataGridHeader { Name = "Secondary Admin" },
                new DataGridHeader { Name = "Total Items" },
                new DataGridHeader { Name = "Total Files" },
                new DataGridHeader { Name = "Microsoft 365 Group", ControlType = SGFieldType.YesNoColor },
                new DataGridHeader { Name = "Files Viewed or Edited" },
                new DataGridHeader { Name = "Page Views" },
                new DataGridHeader { Name = "Page Visits" },
                new DataGridHeader { Name = "Files" },
                new DataGridHeader { Name = "Description" }
            };
            datagridHeader.AddRange(columnAdditional.OrderBy(s => s.Name));
            return datagridHeader;
        }

        /// <summary>
        /// The flag switches which of two columns gets CanEnable. When true, "Email" gets CanEnable
        /// false and "Is Site Admin" gets true. With the default of false it is the reverse. Every
        /// other entry is the same either way.
        /// </summary>
        public static List<DataGridHeader> GetOrphanUserColumns(bool isOrphanUsersColumns = false)
        {
            var datagridHeader = FillAndGetDefaultValues();

            var columnAdditional = new List<DataGridHeader>
            {
                new DataGridHeader { Name = "Id" },
                new DataGridHeader { Name = "Name", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Email", IsSelected = true, CanEnable = !isOrphanUsersColumns },
                new DataGridHeader { Name = "Login Name" },
                new DataGridHeader { Name = "Is Site Admin", IsSelected = true, CanEnable = isOrphanUsersColumns, ControlType = SGFieldType.YesNoColor },
                new DataGridHeader { Name = "Guest", IsSelected = true, ControlType = SGFieldType.YesNoColor },
                new DataGridHeader { Name = "Is Orphan", IsSelected = true, ControlType = SGFieldType.YesNoColor },
                new DataGridHeader { Name = "Site Collection Url", IsSelected = true, CanEnable = false }


            };
            datagridHeader.AddRange(columnAdditional.OrderBy(s => s.Name));
            return datagridHeader;
        }

        /// <summary>
        /// Builds the privilege grid's columns. "Guest" and "Is Site Admin" are YesNoColor columns
        /// here, and the same names appear among PrepareNameByType's "0" versus Yes cases. The
        /// names "Highest Previlege" and the method name are exact strings and must be matched as
        /// written by any code that looks them up.
        /// </summary>
        public static List<DataGridHeader> GetUsersWithHighestPrevileges()
        {
            var datagridHeader = FillAndGetDefaultValues();

            var columnAdditional = new List<DataGridHeader>
            {
                 new DataGridHeader { Name = "Name", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Email", IsSelected = true },
                new DataGridHeader { Name = "Site Name", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Is Site Admin", IsSelected = true, CanEnable = false, ControlType = SGFieldType.YesNoColor },
                new DataGridHeader { Name = "Guest", IsSelected = true, ControlType = SGFieldType.YesNoColor },
                new DataGridHeader { Name = "Site Collection Url", IsSelected = true },
                new DataGridHeader { Name = "Highest Previlege", IsSelected = true, CanEnable = false },
                new DataGridHeader { Name = "Login Name" },
                new DataGridHeader { Name = "Id" }
            };
            // After sorting, the added columns run "Email", "Guest", "Highest Previlege", "Id",
            // "Is Site Admin", "Login Name", "Name", "Site Collection Url", "Site Name", all
            // following the headers from FillAndGetDefaultValues.
            datagridHeader.AddRange(columnAdditional.OrderBy(s => s.Name));
            return datagridHeader;


        }

    }
}
