/*
 * Builds the column definitions for several activity and sharing report grids, one static method
 * per grid. Each method takes the list returned by FillAndGetDefaultValues, appends a fixed block
 * of DataGridHeader entries sorted by Name, and returns the combined list. Every grid shares a
 * core of eight columns that start with IsSelected set: User Name, Activity Date, Activity,
 * Activity On, Details, Activity Path, Site Name and Web Title. The methods differ only in which
 * extra columns they add and in a few flags, and no state is kept between calls.
 */
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {
        /// <summary>
        /// Sharing analytics grid with 27 appended columns, the smallest set here. It has no Target
        /// User/Group, Destination, Version or Is External User columns. Eight entries start
        /// selected, and four of them (User Name, Activity Date, Activity, Activity On) have
        /// CanEnable set to false.
        /// </summary>
        public static List<DataGridHeader> GetSiteSharingAnalyticsColumns()
        {
            // The default entries come first and keep whatever order FillAndGetDefaultValues gives
            // them. Only the appended block is sorted, so no name from the defaults is interleaved
            // with the names added below.
            var columns = FillAndGetDefaultValues();
            
            // The order written in this initializer has no effect on the result, because OrderBy(s
            // => s.Name) reorders the whole block. For example, "Activity", "Activity Date",
            // "Activity On" and "Activity Path" end up adjacent in that order: the shorter prefix
            // sorts first, then D < O < P. OrderBy is a stable sort, so equal names would keep
            // their written order. In this method the group before the blank line starts selected
            // and everything after it starts unselected.
            columns.AddRange(new List<DataGridHeader> 
            {
                new DataGridHeader {Name="Site Name", IsSelected= true },
                new DataGridHeader {Name="User Name", IsSelected= true, CanEnable= false },
                new DataGridHeader {Name="Activity Date", IsSelected= true, CanEnable= false , ControlType = SGFieldType.DateOnly},
                new DataGridHeader {Name="Activity", IsSelected= true, CanEnable= false, ControlType = SGFieldType.Dropdown } ,
                new DataGridHeader {Name="Web Title", IsSelected= true },
                new DataGridHeader { Name="Activity On", IsSelected= true, CanEnable= false, ControlType= SGFieldType.MultiLineText },
                new DataGridHeader { Name="Details", IsSelected= true },
                new DataGridHeader { Name="Activity Path", IsSelected= true },

                new DataGridHeader { Name="Site"},
                new DataGridHeader { Name="Site Collection Url"},
                new DataGridHeader { Name="Web Id"},
                new DataGridHeader { Name="Site Url"},
                new DataGridHeader { Name="List Title"},
                new DataGridHeader { Name="List Url"},
                new DataGridHeader { Name="Source File Name"},
                new DataGridHeader { Name="Source File Extension"},
                new DataGridHeader { Name="Source Relative Url"},
                new DataGridHeader { Name="User Id"},
                new DataGridHeader { Name="User Email"},
                new DataGridHeader { Name="Id"},
                new DataGridHeader { Name="Modified Properties"},
                new DataGridHeader { Name="Event Data"},
                new DataGridHeader { Name="Unique Sharing Id"},
                new DataGridHeader { Name="IP Address"},
                new DataGridHeader { Name="User agent"},
                new DataGridHeader { Name="Workload"},
                new DataGridHeader { Name="Record type", ControlType = SGFieldType.MultiLineText},
            }.OrderBy(s => s.Name).ToList());

            // The DataGridHeader objects appended here are created on each call. Changing their
            // IsSelected flag in one grid therefore leaves the headers returned by other calls
            // untouched.
            return columns;
        }

        /// <summary>
        /// Highest security activities grid with 29 appended columns. It has the same names as
        /// GetRecentSecurityActivitiesColumns, including Target User/Group Type and Name. The only
        /// flag difference is Site Url, which has CanEnable set to false here while still starting
        /// unselected.
        /// </summary>
        public static List<DataGridHeader> GetHighestSecurityActivitiesColumns()
        {
            var columns = FillAndGetDefaultValues();

            // Site Name and Web Title are written after the blank line yet still start selected.
            // Selection is set entry by entry rather than by grouping, and the sort discards the
            // written grouping anyway.
            columns.AddRange(new List<DataGridHeader>
            {
                
                new DataGridHeader {Name="Id"},
                new DataGridHeader {Name="User Name", IsSelected= true, CanEnable= false },
                new DataGridHeader {Name="Activity Date", IsSelected= true, CanEnable= false , ControlType = SGFieldType.DateOnly},
                new DataGridHeader {Name="Activity On", IsSelected= true, CanEnable= false, ControlType= SGFieldType.MultiLineText },
                new DataGridHeader {Name="Activity", IsSelected= true, CanEnable= false, ControlType = SGFieldType.Dropdown } ,
                new DataGridHeader { Name="Details", IsSelected= true },
                new DataGridHeader { Name="Activity Path", IsSelected= true },

                new DataGridHeader { Name="Site"},
                new DataGridHeader {Name="Site Name", IsSelected= true },
                new DataGridHeader { Name="Site Collection Url"},
                new DataGridHeader { Name="Web Id"},
                new DataGridHeader { Name="Web Title", IsSelected= true },
                new DataGridHeader { Name="Site Url", CanEnable=false }, 
                new DataGridHeader { Name="List Title"},
                new DataGridHeader { Name="List Url"},
                new DataGridHeader { Name="Source File Name"},
                new DataGridHeader { Name="Source File Extension"},
                new DataGridHeader { Name="Source Relative Url"},
                new DataGridHeader { Name="User Id"},
                new DataGridHeader { Name="User Email"},
                new DataGridHeader { Name="Target User/Group Type"},
                new DataGridHeader { Name="Target User/Group Name"},
                new DataGridHeader { Name="Modified Properties"},
                new DataGridHeader { Name="Event Data"},
                new DataGridHeader { Name="Unique Sharing Id"},
                new DataGridHeader { Name="IP Address"},
                new DataGridHeader { Name="User agent"},
                new DataGridHeader { Name="Workload"},
                new DataGridHeader { Name="Record type", ControlType = SGFieldType.MultiLineText},
            }.OrderBy(s => s.Name).ToList());

            return columns;
        }

        /// <summary>
        /// Recent security activities grid with the same 29 column names and flags as the
        /// highest-activities grid, except that Site Url keeps the default CanEnable. Activity Date
        /// is written first here, but after sorting it lands after Activity, as in every other
        /// method.
        /// </summary>
        public static List<DataGridHeader> GetRecentSecurityActivitiesColumns()
        {
            var columns = FillAndGetDefaultValues();

            columns.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {Name="Activity Date", IsSelected= true, CanEnable= false , ControlType = SGFieldType.DateOnly},
                new DataGridHeader {Name="User Name", IsSelected= true, CanEnable= false },
                new DataGridHeader {Name="Activity", IsSelected= true, CanEnable= false, ControlType = SGFieldType.Dropdown } ,
                new DataGridHeader {Name="Site Name", IsSelected= true },
                new DataGridHeader { Name="Web Title", IsSelected= true },
                new DataGridHeader { Name="Activity On", IsSelected= true, CanEnable= false, ControlType= SGFieldType.MultiLineText },
                new DataGridHeader { Name="Details", IsSelected= true },
                new DataGridHeader { Name="Activity Path", IsSelected= true },

                new DataGridHeader { Name="Site"},
                new DataGridHeader { Name="Site Collection Url"},
                new DataGridHeader { Name="Web Id"},
                new DataGridHeader { Name="Id"},
                new DataGridHeader { Name="Site Url"},
                new DataGridHeader { Name="List Title"},
                new DataGridHeader { Name="List Url"},
                new DataGridHeader { Name="Source File Name"},
                new DataGridHeader { Name="Source File Extension"},
                new DataGridHeader { Name="Source Relative Url"},
                new DataGridHeader { Name="User Id"},
                new DataGridHeader { Name="User Email"},
                new DataGridHeader { Name="Target User/Group Type"},
                new DataGridHeader { Name="Target User/Group Name"},
                new DataGridHeader { Name="Modified Properties"},
                new DataGridHeader { Name="Event Data"},
                new DataGridHeader { Name="Unique Sharing Id"},
                new DataGridHeader { Name="IP Address"},
                new DataGridHeader { Name="User agent"},
                new DataGridHeader { Name="Workload"},
                new DataGridHeader { Name="Record type", ControlType = SGFieldType.MultiLineText},
            }.OrderBy(s => s.Name).ToList());

            return columns;
        }

        /// <summary>
        /// Per-user highest activities grid with 34 appended columns, the largest set here. It adds
        /// Destination File Name, Destination File Extension, Destination Relative Url, Version and
        /// Is External User to the security-activity columns. Ten columns start selected: the
        /// shared eight plus List Title and Is External User. This is the only method that selects
        /// List Title.
        /// </summary>
        public static List<DataGridHeader> GetUsersHighestActivitiesColumns()
        {
            var columns = FillAndGetDefaultValues();

            // Is External User is the only column with ControlType set to SGFieldType.Boolean. The
            // other typed columns are Activity Date (DateOnly), Activity (Dropdown), and Activity
            // On and Record type (MultiLineText); every other entry leaves ControlType at its
            // default.
            columns.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {Name="User Name", IsSelected= true, CanEnable= false },
                new DataGridHeader {Name="Activity Date", IsSelected= true, CanEnable= false , ControlType = SGFieldType.DateOnly},
                new DataGridHeader {Name="Activity On", IsSelected= true, CanEnable= false, ControlType= SGFieldType.MultiLineText },
                new DataGridHeader {Name="Activity", IsSelected= true, CanEnable= false, ControlType = SGFieldType.Dropdown } ,
                new DataGridHeader { Name="Details", IsSelected= true },
                new DataGridHeader { Name="Activity Path", IsSelected= true },

                new DataGridHeader { Name="Site"},
                new DataGridHeader {Name="Site Name", IsSelected= true },
                new DataGridHeader { Name="Site Collection Url"},
                new DataGridHeader { Name="Web Id"},
                new DataGridHeader { Name="Web Title", IsSelected= true },
                new DataGridHeader { Name="Site Url"},
                new DataGridHeader {Name="List Title", IsSelected= true },
                new DataGridHeader { Name="List Url"},
                new DataGridHeader { Name="Source File Name"},
                new DataGridHeader { Name="Source File Extension"},
                new DataGridHeader { Name="Source Relative Url"},
                new DataGridHeader { Name="Destination File Name"},
                new DataGridHeader { Name="Destination File Extension"},
                new DataGridHeader { Name="Destination Relative Url"},
                new DataGridHeader { Name="User Id"},
                new DataGridHeader { Name="User Email"},
                new DataGridHeader { Name="Id"},
                new DataGridHeader { Name="Target User/Group Type"},
                new DataGridHeader { Name="Target User/Group Name"},
                new DataGridHeader { Name="Modified Properties"},
                new DataGridHeader { Name="Event Data"},
                new DataGridHeader { Name="Version"},
                new DataGridHeader { Name="Unique Sharing Id"},
                new DataGridHeader { Name="IP Address"},
                new DataGridHeader { Name="User agent"},
                new DataGridHeader { Name="Workload"},
                new DataGridHeader { Name="Record type", ControlType = SGFieldType.MultiLineText},
                new DataGridHeader {Name="Is External User", IsSelected= true , ControlType= SGFieldType.Boolean },
            }.OrderBy(s => s.Name).ToList());

            return columns;
        }

        /// <summary>
        /// User analytics grid with the same 34 column names as GetUsersHighestActivitiesColumns
        /// and identical flags, except List Title. Here List Title starts unselected, which leaves
        /// nine selected columns.
        /// </summary>
        public static List<DataGridHeader> GetUsersAnyalticsColumns()
        {
            var columns = FillAndGetDefaultValues();

            columns.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {Name="User Name", IsSelected= true, CanEnable= false },
                new DataGridHeader {Name="Activity Date", IsSelected= true, CanEnable= false , ControlType = SGFieldType.DateOnly},
                new DataGridHeader {Name="Activity On", IsSelected= true, CanEnable= false, ControlType= SGFieldType.MultiLineText },
                new DataGridHeader {Name="Activity", IsSelected= true, CanEnable= false, ControlType = SGFieldType.Dropdown } ,
                new DataGridHeader { Name="Details", IsSelected= true },
                new DataGridHeader { Name="Activity Path", IsSelected= true },

                new DataGridHeader { Name="Site"},
                new DataGridHeader {Name="Site Name", IsSelected= true },
                new DataGridHeader { Name="Site Collection Url"},
                new DataGridHeader { Name="Web Id"},
                new DataGridHeader { Name="Web Title", IsSelected= true },
                new DataGridHeader { Name="Site Url"},
                new DataGridHeader { Name="List Title"},
                new DataGridHeader { Name="List Url"},
                new DataGridHeader { Name="Source File Name"},
                new DataGridHeader { Name="Source File Extension"},
                new DataGridHeader { Name="Source Relative Url"},
                new DataGridHeader { Name="Destination File Name"},
                new DataGridHeader { Name="Destination File Extension"},
                new DataGridHeader { Name="Destination Relative Url"},
                new DataGridHeader { Name="User Id"},
                new DataGridHeader { Name="User Email"},
                new DataGridHeader { Name="Id"},
                new DataGridHeader { Name="Target User/Group Type"},
                new DataGridHeader { Name="Target User/Group Name"},
                new DataGridHeader { Name="Modified Properties"},
                new DataGridHeader { Name="Event Data"},
                new DataGridHeader { Name="Version"},
                new DataGridHeader { Name="Unique Sharing Id"},
                new DataGridHeader { Name="IP Address"},
                new DataGridHeader { Name="User agent"},
                new DataGridHeader { Name="Workload"},
                new DataGridHeader { Name="Record type", ControlType = SGFieldType.MultiLineText},
                new DataGridHeader {Name="Is External User", IsSelected= true , ControlType= SGFieldType.Boolean },
            }.OrderBy(s => s.Name).ToList());

            return columns;
        }

        /// <summary>
        /// Sharing links grid whose appended block matches GetUsersAnyalticsColumns entry for
        /// entry, including names, IsSelected, CanEnable and ControlType. Because each method
        /// builds its own initializer, editing one list does not change the other.
        /// </summary>
        public static List<DataGridHeader> GetSharingLinksColumns()
        {
            var columns = FillAndGetDefaultValues();

            // The Destination columns and Version appear here, as in both user grids, but not in
            // the three security or sharing analytics grids above. Is External User is again the
            // only Boolean column and starts selected.
            columns.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {Name="User Name", IsSelected= true, CanEnable= false },
                new DataGridHeader {Name="Activity Date", IsSelected= true, CanEnable= false , ControlType = SGFieldType.DateOnly},
                new DataGridHeader {Name="Activity On", IsSelected= true, CanEnable= false, ControlType= SGFieldType.MultiLineText },
                new DataGridHeader {Name="Activity", IsSelected= true, CanEnable= false, ControlType = SGFieldType.Dropdown } ,
                new DataGridHeader { Name="Details", IsSelected= true },
                new DataGridHeader { Name="Activity Path", IsSelected= true },

                new DataGridHeader { Name="Site"},
                new DataGridHeader {Name="Site Name", IsSelected= true },
                new DataGridHeader { Name="Site Collection Url"},
                new DataGridHeader { Name="Web Id"},
                new DataGridHeader { Name="Web Title", IsSelected= true },
                new DataGridHeader { Name="Site Url"},
                new DataGridHeader { Name="List Title"},
                new DataGridHeader { Name="List Url"},
                new DataGridHeader { Name="Source File Name"},
                new DataGridHeader { Name="Source File Extension"},
                new DataGridHeader { Name="Source Relative Url"},
                new DataGridHeader { Name="Destination File Name"},
                new DataGridHeader { Name="Destination File Extension"},
                new DataGridHeader { Name="Destination Relative Url"},
                new DataGridHeader { Name="User Id"},
                new DataGridHeader { Name="User Email"},
                new DataGridHeader { Name="Id"},
                new DataGridHeader { Name="Target User/Group Type"},
                new DataGridHeader { Name="Target User/Group Name"},
                new DataGridHeader { Name="Modified Properties"},
                new DataGridHeader { Name="Event Data"},
                new DataGridHeader { Name="Version"},
                new DataGridHeader { Name="Unique Sharing Id"},
                new DataGridHeader { Name="IP Address"},
                new DataGridHeader { Name="User agent"},
                new DataGridHeader { Name="Workload"},
                new DataGridHeader { Name="Record type", ControlType = SGFieldType.MultiLineText},
                new DataGridHeader {Name="Is External User", IsSelected= true , ControlType= SGFieldType.Boolean },
            }.OrderBy(s => s.Name).ToList());

            // The returned list holds the default entries followed by the 34 sorted entries, so
            // its length is the default count plus 34.
            return columns;
        }
    }
}
