/*
 * Builds the column header lists for several activity-report data grids. Each public method takes
 * the list returned by FillAndGetDefaultValues, appends its own DataGridHeader entries sorted by
 * Name, and returns that combined list, so the default entries come first and the report-specific
 * ones follow in alphabetical order. The methods share no state in this file and can be called in
 * any order. They differ only in which columns they add and which of those set IsSelected,
 * CanEnable or ControlType. Five methods add the same thirty-four names, while the visitors grid
 * adds a shorter set of twenty-two.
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
        /// Returns the headers for the site highest-activities grid: the defaults plus thirty-four
        /// named columns. Ten of them are marked IsSelected: User Name, Activity Date, Activity On,
        /// Activity, Details, Activity Path, Site Name, Web Title and Is External User. Four of
        /// those also set CanEnable to false: User Name, Activity Date, Activity On and Activity.
        /// Any property left out of an initializer keeps the DataGridHeader default.
        /// </summary>
        public static List<DataGridHeader> GetSiteHighestActivitiesAndUniqueColumns()
        {
            // The list from FillAndGetDefaultValues is extended in place by AddRange below, and
            // that same list instance is what the method returns.
            List<DataGridHeader> headers = FillAndGetDefaultValues();
            // OrderBy sorts by Name with the default string comparer before appending, so the
            // order in which the initializers are written has no effect on the result. A shorter
            // name that is a prefix sorts first. For example "Activity" comes before "Activity
            // Date", "Activity On" and "Activity Path", and "Site" comes before "Site Collection
            // Url", "Site Name" and "Site Url". Only the appended block is sorted; the default
            // entries ahead of it keep their own order.
            headers.AddRange(new List<DataGridHeader>()
            {
                new DataGridHeader(){Name="User Name",IsSelected=true,CanEnable=false},
                new DataGridHeader(){Name="Activity Date",IsSelected=true,CanEnable=false,ControlType=SGFieldType.DateTime},
                new DataGridHeader(){Name="Activity On",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Boolean},
                new DataGridHeader(){Name="Activity",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Activity},
                new DataGridHeader(){Name="Details",IsSelected=true},
                new DataGridHeader(){Name="Activity Path",IsSelected=true},

                new DataGridHeader(){Name="Site"},
                new DataGridHeader(){Name="Site Name", IsSelected=true},
                new DataGridHeader(){Name="Site Collection Url"},
                new DataGridHeader(){Name="Web Id"},
                new DataGridHeader(){Name="Web Title",IsSelected=true},
                new DataGridHeader(){Name="Site Url"},
                new DataGridHeader(){Name="List Title"},
                new DataGridHeader(){Name="List Url"},
                new DataGridHeader(){Name="Source File Name"},
                new DataGridHeader(){Name="Source File Extension"},
                new DataGridHeader(){Name="Source Relative Url"},
                new DataGridHeader(){Name="Destination File Name"},
                new DataGridHeader(){Name="Destination File Extension"},
                new DataGridHeader(){Name="Destination Relative Url"},

                new DataGridHeader(){Name="User Id"},
                new DataGridHeader(){Name="User Email"},
                new DataGridHeader(){Name="Id"},
                new DataGridHeader(){Name="Target User/Group Type"},
                new DataGridHeader(){Name="Target User/Group Name"},
                new DataGridHeader(){Name="Modified Properties"},
                new DataGridHeader(){Name="Event Data"},
                new DataGridHeader(){Name="Version"},
                new DataGridHeader(){Name="Unique Sharing Id"},
                
                new DataGridHeader(){Name="IP Address"},
                new DataGridHeader(){Name="User agent"},
                new DataGridHeader(){Name="Workload"},
                new DataGridHeader(){Name="Record type",ControlType=SGFieldType.Boolean},

                new DataGridHeader(){Name="Is External User",IsSelected=true,ControlType=SGFieldType.RadioButton}
            }.OrderBy(s => s.Name).ToList());
            // The result holds the default entries followed by the thirty-four sorted entries. The
            // grid's column order comes from this sequence, not from the layout of the source.
            return headers;
        }

        /// <summary>
        /// Returns the headers for the document-activity grid. It has the same thirty-four names
        /// and settings as GetSiteHighestActivitiesAndUniqueColumns, with one difference: Source
        /// File Name, Source File Extension and Source Relative Url are also marked IsSelected.
        /// That gives thirteen selected columns in place of ten. The destination file columns
        /// remain unselected.
        /// </summary>
        public static List<DataGridHeader> GetDocumentActivityColumns()
        {
            // Starts from the shared default headers, which stay ahead of the sorted block
            // appended next.
            List<DataGridHeader> headers = FillAndGetDefaultValues();
            // Sorting by Name places the three selected source-file columns together, between
            // "Source File Extension" and "Source Relative Url" order, after the "Site..." entries
            // and before "Target User/Group Name".
            headers.AddRange(new List<DataGridHeader>()
            {
                new DataGridHeader(){Name="User Name",IsSelected=true,CanEnable=false},
                new DataGridHeader(){Name="Activity Date",IsSelected=true,CanEnable=false,ControlType=SGFieldType.DateTime},
                new DataGridHeader(){Name="Activity On",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Boolean},
                new DataGridHeader(){Name="Activity",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Activity},
                new DataGridHeader(){Name="Details",IsSelected=true},
                new DataGridHeader(){Name="Activity Path",IsSelected=true},

                new DataGridHeader(){Name="Site"},
                new DataGridHeader(){Name="Site Name",IsSelected=true},
                new DataGridHeader(){Name="Site Collection Url"},
                new DataGridHeader(){Name="Web Id"},
                new DataGridHeader(){Name="Web Title",IsSelected=true},
                new DataGridHeader(){Name="Site Url"},
                new DataGridHeader(){Name="List Title"},
                new DataGridHeader(){Name="List Url"},
                new DataGridHeader(){Name="Source File Name",IsSelected=true},
                new DataGridHeader(){Name="Source File Extension",IsSelected=true},
                new DataGridHeader(){Name="Source Relative Url",IsSelected=true},
                new DataGridHeader(){Name="Destination File Name"},
                new DataGridHeader(){Name="Destination File Extension"},
                new DataGridHeader(){Name="Destination Relative Url"},

                new DataGridHeader(){Name="User Id"},
                new DataGridHeader(){Name="User Email"},
                new DataGridHeader(){Name="Id"},
                new DataGridHeader(){Name="Target User/Group Type"},
                new DataGridHeader(){Name="Target User/Group Name"},
                new DataGridHeader(){Name="Modified Properties"},
                new DataGridHeader(){Name="Event Data"},
                new DataGridHeader(){Name="Version"},
                new DataGridHeader(){Name="Unique Sharing Id"},
                
                new DataGridHeader(){Name="IP Address"},
                new DataGridHeader(){Name="User agent"},
                new DataGridHeader(){Name="Workload"},
                new DataGridHeader(){Name="Record type",ControlType=SGFieldType.Boolean},

                new DataGridHeader(){Name="Is External User",IsSelected=true,ControlType=SGFieldType.RadioButton}
            }.OrderBy(s => s.Name).ToList());
            // Returns the defaults followed by the alphabetically sorted document-activity
            // columns.
            return headers;
        }

        /// <summary>
        /// Adds exactly the same thirty-four names with the same IsSelected, CanEnable and
        /// ControlType values as GetSiteHighestActivitiesAndUniqueColumns. After sorting, the
        /// appended block is identical in content and order. A change to one list therefore has to
        /// be copied to the other if the two grids are meant to stay alike.
        /// </summary>
        public static List<DataGridHeader> GetSiteHighestExternalActivitiesColumns()
        {
            // Default headers first; the report-specific entries are appended after them.
            List<DataGridHeader> headers = FillAndGetDefaultValues();
            // Sorted by Name, so the resulting order matches the site highest-activities list
            // entry for entry.
            headers.AddRange(new List<DataGridHeader>()
            {
                new DataGridHeader(){Name="User Name",IsSelected=true,CanEnable=false},
                new DataGridHeader(){Name="Activity Date",IsSelected=true,CanEnable=false,ControlType=SGFieldType.DateTime},
                new DataGridHeader(){Name="Activity On",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Boolean},
                new DataGridHeader(){Name="Activity",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Activity},
                new DataGridHeader(){Name="Details",IsSelected=true},
                new DataGridHeader(){Name="Activity Path",IsSelected=true},

                new DataGridHeader(){Name="Site"},
                new DataGridHeader(){Name="Site Name",IsSelected=true},
                new DataGridHeader(){Name="Site Collection Url"},
                new DataGridHeader(){Name="Web Id"},
                new DataGridHeader(){Name="Web Title",IsSelected=true},
                new DataGridHeader(){Name="Site Url"},
                new DataGridHeader(){Name="List Title"},
                new DataGridHeader(){Name="List Url"},
                new DataGridHeader(){Name="Source File Name"},
                new DataGridHeader(){Name="Source File Extension"},
                new DataGridHeader(){Name="Source Relative Url"},
                new DataGridHeader(){Name="Destination File Name"},
                new DataGridHeader(){Name="Destination File Extension"},
                new DataGridHeader(){Name="Destination Relative Url"},

                new DataGridHeader(){Name="User Id"},
                new DataGridHeader(){Name="User Email"},
                new DataGridHeader(){Name="Id"},
                new DataGridHeader(){Name="Target User/Group Type"},
                new DataGridHeader(){Name="Target User/Group Name"},
                new DataGridHeader(){Name="Modified Properties"},
                new DataGridHeader(){Name="Event Data"},
                new DataGridHeader(){Name="Version"},
                new DataGridHeader(){Name="Unique Sharing Id"},
                
                new DataGridHeader(){Name="IP Address"},
                new DataGridHeader(){Name="User agent"},
                new DataGridHeader(){Name="Workload"},
                new DataGridHeader(){Name="Record type",ControlType=SGFieldType.Boolean},

                new DataGridHeader(){Name="Is External User",IsSelected=true,ControlType=SGFieldType.RadioButton}
            }.OrderBy(s => s.Name).ToList());
            // Returns the defaults plus the sorted thirty-four columns.
            return headers;
        }

        /// <summary>
        /// Returns the headers for the external/internal sharing grid. Its initializers list
        /// Activity Date, Is External User, User Name, Activity, Site Name and Activity On ahead of
        /// the rest, but OrderBy discards that order. The appended set carries the same thirty-four
        /// names and settings as GetSiteHighestActivitiesAndUniqueColumns. To make those columns
        /// appear first, the sort would have to change; reordering the initializers alone does
        /// nothing.
        /// </summary>
        public static List<DataGridHeader> GetExternalInternalSharingColumns()
        {
            // Default headers come first; nothing in this method reorders or filters them.
            List<DataGridHeader> headers = FillAndGetDefaultValues();
            // After sorting, "Activity Date" lands after "Activity", and "Is External User" sits
            // between "IP Address" and "List Title" order by Name, not near the top as written.
            headers.AddRange(new List<DataGridHeader>()
            {
                new DataGridHeader(){Name="Activity Date",IsSelected=true,CanEnable=false,ControlType=SGFieldType.DateTime},
                new DataGridHeader(){Name="Is External User",IsSelected=true,ControlType=SGFieldType.RadioButton},
                new DataGridHeader(){Name="User Name",IsSelected=true,CanEnable=false},
                new DataGridHeader(){Name="Activity",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Activity},
                new DataGridHeader(){Name="Site Name",IsSelected=true},
                new DataGridHeader(){Name="Activity On",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Boolean},
                new DataGridHeader(){Name="Details",IsSelected=true},
                new DataGridHeader(){Name="Activity Path",IsSelected=true},

                new DataGridHeader(){Name="Site"},
                new DataGridHeader(){Name="Site Collection Url"},
                new DataGridHeader(){Name="Web Id"},
                new DataGridHeader(){Name="Web Title",IsSelected=true},
                new DataGridHeader(){Name="Site Url"},
                new DataGridHeader(){Name="List Title"},
                new DataGridHeader(){Name="List Url"},
                new DataGridHeader(){Name="Source File Name"},
                new DataGridHeader(){Name="Source File Extension"},
                new DataGridHeader(){Name="Source Relative Url"},
                new DataGridHeader(){Name="Destination File Name"},
                new DataGridHeader(){Name="Destination File Extension"},
                new DataGridHeader(){Name="Destination Relative Url"},

                new DataGridHeader(){Name="User Id"},
                new DataGridHeader(){Name="User Email"},
                new DataGridHeader(){Name="Id"},
                new DataGridHeader(){Name="Target User/Group Type"},
                new DataGridHeader(){Name="Target User/Group Name"},
                new DataGridHeader(){Name="Modified Properties"},
                new DataGridHeader(){Name="Event Data"},
                new DataGridHeader(){Name="Version"},
                new DataGridHeader(){Name="Unique Sharing Id"},
                
                new DataGridHeader(){Name="IP Address"},
                new DataGridHeader(){Name="User agent"},
                new DataGridHeader(){Name="Workload"},
                new DataGridHeader(){Name="Record type",ControlType=SGFieldType.Boolean}
            }.OrderBy(s => s.Name).ToList());
            // Returns the defaults followed by the name-sorted sharing columns.
            return headers;
        }

        /// <summary>
        /// Returns the headers for the security highest-activities grid. The thirty-four names and
        /// their settings again match GetSiteHighestActivitiesAndUniqueColumns. Is External User is
        /// written near the end here, and Web Title among the first entries, but sorting makes the
        /// position in the initializer irrelevant.
        /// </summary>
        public static List<DataGridHeader> GetSecurityHighestActivitiesColumns()
        {
            // Starts from the default headers, which precede the sorted block.
            List<DataGridHeader> headers = FillAndGetDefaultValues();
            // The trailing comma after the last initializer is allowed by C# collection
            // initializers and adds no entry, so the count stays at thirty-four.
            headers.AddRange(new List<DataGridHeader>()
            {
                new DataGridHeader(){Name="Activity Date",IsSelected=true,CanEnable=false,ControlType=SGFieldType.DateTime},
                new DataGridHeader(){Name="User Name",IsSelected=true,CanEnable=false},
                new DataGridHeader(){Name="Activity",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Activity},
                new DataGridHeader(){Name="Site Name",IsSelected=true},
                new DataGridHeader(){Name="Web Title",IsSelected=true},
                new DataGridHeader(){Name="Activity On",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Boolean},
                new DataGridHeader(){Name="Details",IsSelected=true},
                new DataGridHeader(){Name="Activity Path",IsSelected=true},

                new DataGridHeader(){Name="Site"},
                new DataGridHeader(){Name="Site Collection Url"},
                new DataGridHeader(){Name="Web Id"},
                new DataGridHeader(){Name="Site Url"},
                new DataGridHeader(){Name="List Title"},
                new DataGridHeader(){Name="List Url"},
                new DataGridHeader(){Name="Source File Name"},
                new DataGridHeader(){Name="Source File Extension"},
                new DataGridHeader(){Name="Source Relative Url"},
                new DataGridHeader(){Name="Destination File Name"},
                new DataGridHeader(){Name="Destination File Extension"},
                new DataGridHeader(){Name="Destination Relative Url"},

                new DataGridHeader(){Name="User Id"},
                new DataGridHeader(){Name="User Email"},
                new DataGridHeader(){Name="Id"},
                new DataGridHeader(){Name="Target User/Group Type"},
                new DataGridHeader(){Name="Target User/Group Name"},
                new DataGridHeader(){Name="Modified Properties"},
                new DataGridHeader(){Name="Event Data"},
                new DataGridHeader(){Name="Version"},
                new DataGridHeader(){Name="Unique Sharing Id"},

                new DataGridHeader(){Name="Is External User",IsSelected=true,ControlType=SGFieldType.RadioButton},
                new DataGridHeader(){Name="IP Address"},
                new DataGridHeader(){Name="User agent"},
                new DataGridHeader(){Name="Workload"},
                new DataGridHeader(){Name="Record type",ControlType=SGFieldType.Boolean},
            }.OrderBy(s => s.Name).ToList());
            // Returns the defaults plus the sorted security columns.
            return headers;
        }

        /// <summary>
        /// Returns a shorter header set for the visitors grid: twenty-two names. It has no
        /// destination-file, target user/group, Modified Properties, Unique Sharing Id, IP Address,
        /// User agent, Workload, Record type or Is External User columns. Two settings differ from
        /// the other lists. Activity On is selected but does not set CanEnable, so it keeps the
        /// type's default. Web Title sets CanEnable to false.
        /// </summary>
        public static List<DataGridHeader> GetVistorsWithHighestActivitiesColumns()
        {
            // Default headers first, as in every other method here.
            List<DataGridHeader> headers = FillAndGetDefaultValues();
            // "Id" is written first but is sorted by Name along with everything else. Under the
            // default comparer it follows "Details" and "Event Data" and precedes "List Title".
            headers.AddRange(new List<DataGridHeader>()
            {
                new DataGridHeader(){Name="Id"},
                new DataGridHeader(){Name="User Name",IsSelected=true,CanEnable=false},
                new DataGridHeader(){Name="Activity Date",IsSelected=true,CanEnable=false,ControlType=SGFieldType.DateTime},
                new DataGridHeader(){Name="Activity On",IsSelected=true,ControlType=SGFieldType.Boolean},
                new DataGridHeader(){Name="Activity",IsSelected=true,CanEnable=false,ControlType=SGFieldType.Activity},
                new DataGridHeader(){Name="Details",IsSelected=true},
                new DataGridHeader(){Name="Activity Path",IsSelected=true},

                new DataGridHeader(){Name="Site"},
                new DataGridHeader(){Name="Site Name",IsSelected=true},
                new DataGridHeader(){Name="Site Collection Url"},
                new DataGridHeader(){Name="Web Id"},
                new DataGridHeader(){Name="Web Title",IsSelected=true,CanEnable=false},
                new DataGridHeader(){Name="Site Url"},
                new DataGridHeader(){Name="List Title"},
                new DataGridHeader(){Name="List Url"},
                new DataGridHeader(){Name="Source File Name"},
                new DataGridHeader(){Name="Source File Extension"},
                new DataGridHeader(){Name="Source Relative Url"},

                new DataGridHeader(){Name="User Id"},
                new DataGridHeader(){Name="User Email"},
                new DataGridHeader(){Name="Event Data"},
                new DataGridHeader(){Name="Version"}
            }.OrderBy(s => s.Name).ToList());
            // Returns the defaults followed by the twenty-two sorted visitor columns.
            return headers;
        }
    }
}
