/*
 * Builds the column header definitions for several report data grids and one filter drop-down.
 * Most builders follow one pattern: they take the list returned by FillAndGetDefaultValues, append
 * a fresh block of DataGridHeader objects sorted by Name, and return the combined list. The
 * default entries therefore keep their own position ahead of the report-specific ones. Each header
 * carries a Name plus optional IsSelected, CanEnable and ControlType settings.
 * GetFilterColumnNames and PrepareSMUserDataGridHeaders skip the defaults and the sorting, and
 * return their entries in the order written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Models;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {
        /// <summary>
        /// Group report headers. After sorting, the appended block runs Allow Accept Request To
        /// Join Leave, Allow Members Edit Membership, Allow Request To Join Leave, Contains
        /// External Users, Description, Group Name, Has Highest Privileges, Is Owner Orphan, Only
        /// Allow Members View Membership, Owner, Request To Join Leave Email Setting, Site
        /// Collection Url, Users Count. The order written in the initializer has no effect on the
        /// result.
        /// </summary>
        public static List<DataGridHeader> GetGroupWithHighestUsersColumns()
        {
            // Everything added below goes after whatever this list already holds, and those
            // existing entries are not re-sorted.
            var dataGridHeaders = FillAndGetDefaultValues();
            // OrderBy sorts only this new block, using the default string comparer, and AddRange
            // then appends it. Group Name, Users Count, Owner and Site Collection Url are
            // IsSelected with CanEnable false. Description and Contains External Users are
            // IsSelected without touching CanEnable, and the rest keep DataGridHeader's defaults
            // apart from their ControlType.
            dataGridHeaders.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {Name = "Group Name",IsSelected = true,CanEnable = false},
                new DataGridHeader {Name = "Description",IsSelected = true},
                new DataGridHeader {Name = "Users Count",IsSelected = true,CanEnable = false},
                new DataGridHeader {Name = "Owner",IsSelected = true,CanEnable = false},
                new DataGridHeader {Name = "Site Collection Url", IsSelected = true,CanEnable = false},
                new DataGridHeader {Name = "Allow Members Edit Membership", ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Allow Request To Join Leave", ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Allow Accept Request To Join Leave", ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Only Allow Members View Membership", ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Request To Join Leave Email Setting"},
                new DataGridHeader {Name = "Has Highest Privileges"},
                new DataGridHeader {Name = "Contains External Users", IsSelected = true, ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Is Owner Orphan"}
            }.OrderBy(s => s.Name));
            // The list returned is the one FillAndGetDefaultValues produced, now extended.
            return dataGridHeaders;
        }

        /// <summary>
        /// Site headers for the external sharing report. Site Name, Content Shared with and
        /// External Sharing are IsSelected with CanEnable false, while Site Url, Storage Used,
        /// Primary Admin and Template are IsSelected only. Storage Used is tagged Size and both
        /// date columns are tagged Date.
        /// </summary>
        public static List<DataGridHeader> GetExternalSharingAndSitesCountColumns()
        {
            var dataGridHeaders = FillAndGetDefaultValues();
            // Sorted, this block runs Content Shared with, Created by, Date Created, Depth, and so
            // on through Total Lists. Files lands before Files Viewed or Edited because it is a
            // prefix, and Template lands before the Total entries.
            dataGridHeaders.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {Name = "Site Name", IsSelected = true, CanEnable = false},
                new DataGridHeader { Name = "Content Shared with", ControlType = SGFieldType.Text, IsSelected  = true, CanEnable = false},
                new DataGridHeader {Name = "Site Url", IsSelected = true},
                new DataGridHeader {Name = "External Sharing", ControlType = SGFieldType.YesNo,IsSelected = true,CanEnable = false},
                new DataGridHeader {Name = "Site Id" },
                new DataGridHeader {Name = "Storage Used",ControlType = SGFieldType.Size,IsSelected = true},
                new DataGridHeader {Name = "Primary Admin",IsSelected = true},
                new DataGridHeader {Name = "Template",IsSelected = true},
                new DataGridHeader {Name = "Last Activity",ControlType = SGFieldType.Date},
                new DataGridHeader {Name = "Date Created",ControlType = SGFieldType.Date},
                new DataGridHeader {Name = "Created by"},
                new DataGridHeader {Name = "Secondary Admin"},
                new DataGridHeader {Name = "Microsoft 365 Group",ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Files Viewed or Edited"},
                new DataGridHeader {Name = "Page Views"},
                new DataGridHeader {Name = "Page Visits"},
                new DataGridHeader {Name = "Files"},
                new DataGridHeader {Name = "Description"},
                new DataGridHeader {Name = "Direct Sub Webs"},
                new DataGridHeader {Name = "Indirect Sub Webs"},
                new DataGridHeader {Name = "Depth"},
                new DataGridHeader {Name = "Total Lists"},
                new DataGridHeader {Name = "Total Libraries"},
                new DataGridHeader {Name = "Total Items"},
                new DataGridHeader {Name = "Total Files"}
            }.OrderBy(s => s.Name));
            return dataGridHeaders;
        }

        /// <summary>
        /// Same site columns as the sharing report, but with different flags. Site Name, Site Url,
        /// Direct Sub Webs, Indirect Sub Webs and Depth are IsSelected with CanEnable false, and
        /// Primary Admin is IsSelected only. Storage Used, Template, External Sharing and Content
        /// Shared with are not selected.
        /// </summary>
        public static List<DataGridHeader> GetHighestSubsitesColumns()
        {
            var dataGridHeaders = FillAndGetDefaultValues();
            dataGridHeaders.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {Name = "Site Id" },
                new DataGridHeader {Name = "Site Name" ,
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader {Name = "Site Url" ,
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader {Name = "Storage Used",ControlType = SGFieldType.Size},
                new DataGridHeader {Name = "Primary Admin",IsSelected = true},
                new DataGridHeader {Name = "Template"},
                new DataGridHeader {Name = "Last Activity",ControlType = SGFieldType.Date},
                new DataGridHeader {Name = "Date Created",ControlType = SGFieldType.Date},
                new DataGridHeader {Name = "Created by"},
                new DataGridHeader {Name = "Secondary Admin"},
                new DataGridHeader {Name = "Microsoft 365 Group",ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Files Viewed or Edited"},
                new DataGridHeader {Name = "Page Views"},
                new DataGridHeader {Name = "Page Visits"},
                new DataGridHeader {Name = "Files"},
                new DataGridHeader {Name = "External Sharing",ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Content Shared with", ControlType = SGFieldType.Text},
                new DataGridHeader {Name = "Description"},
                new DataGridHeader {Name = "Direct Sub Webs",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader {Name = "Indirect Sub Webs",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader {Name = "Depth" ,
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader {Name = "Total Lists"},
                new DataGridHeader {Name = "Total Libraries"},
                new DataGridHeader {Name = "Total Items"},
                new DataGridHeader {Name = "Total Files"}
            }.OrderBy(s => s.Name));
            return dataGridHeaders;
        }

        /// <summary>
        /// isExternalOrphanUsers renames two columns, and both stay IsSelected with CanEnable
        /// false. Because the block is sorted by Name, the rename also moves them. With true,
        /// External Users follows External Sharing and Orphan Users follows Microsoft 365 Group.
        /// With false, Viewers and Visits sort last, after Total Lists. This list has Files Count
        /// instead of Files and no Total Files.
        /// </summary>
        public static List<DataGridHeader> GetTopSitesHighestVisitsUniqueViewersColumns(bool isExternalOrphanUsers)
        {
            var dataGridHeaders = FillAndGetDefaultValues();
            dataGridHeaders.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {Name = "Site Id" },
                new DataGridHeader {Name = "Site Name" ,
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader {Name = "Site Url" ,
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader {Name = "Storage Used",ControlType = SGFieldType.Size},
                new DataGridHeader {Name = "Primary Admin",IsSelected = true},
                new DataGridHeader {Name = "Template",IsSelected = true},
                new DataGridHeader {Name = "Last Activity",ControlType = SGFieldType.Date},
                new DataGridHeader {Name = "Date Created",ControlType = SGFieldType.Date},
                new DataGridHeader {Name = "Created by"},
                new DataGridHeader {Name = "Secondary Admin"},
                new DataGridHeader {Name = "Microsoft 365 Group",ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Files Viewed or Edited"},
                new DataGridHeader {Name = "Page Views"},
                new DataGridHeader {Name = "Page Visits"},
                new DataGridHeader {Name = "Files Count"},
                new DataGridHeader {Name = "External Sharing",ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Content Shared with", ControlType = SGFieldType.Text},
                new DataGridHeader
                {
                    Name = isExternalOrphanUsers ? "External Users" : "Visits",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader
                {
                    Name = isExternalOrphanUsers ? "Orphan Users" : "Viewers",
                    IsSelected = true,
                    CanEnable = false
                },
                new DataGridHeader {Name = "Description"},
                new DataGridHeader {Name = "Direct Sub Webs",IsSelected = true},
                new DataGridHeader {Name = "Indirect Sub Webs",IsSelected = true},
                new DataGridHeader {Name = "Depth",IsSelected = true},
                new DataGridHeader {Name = "Total Lists"},
                new DataGridHeader {Name = "Total Libraries"},
                new DataGridHeader {Name = "Total Items"}
            }.OrderBy(s => s.Name));
            return dataGridHeaders;
        }

        /// <summary>
        /// Folder grid headers. All ten appended entries are IsSelected, none sets CanEnable, and
        /// only Total Size has a ControlType (Size).
        /// </summary>
        public static List<DataGridHeader> GetSPFolderDataGridHeader()
        {
            var dataGridHeaders = FillAndGetDefaultValues();
            dataGridHeaders.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {Name = "Name",IsSelected = true},
                new DataGridHeader {Name = "Total Size",ControlType = SGFieldType.Size,IsSelected = true},
                new DataGridHeader {Name = "Files Count",IsSelected = true},
                new DataGridHeader {Name = "Total Folders Count",IsSelected = true},
                new DataGridHeader {Name = "Url",IsSelected = true},
                new DataGridHeader {Name = "List Title",IsSelected = true},
                new DataGridHeader {Name = "List Url",IsSelected = true},
                new DataGridHeader {Name = "Site Name",IsSelected = true},
                new DataGridHeader {Name = "Web Title",IsSelected = true},
                new DataGridHeader {Name = "Site Url",IsSelected = true}
            }.OrderBy(s => s.Name));
            return dataGridHeaders;
        }

        /// <summary>
        /// File grid headers: the folder set without Files Count, Total Folders Count and Site
        /// Name, with all seven IsSelected. Sorted, they run List Title, List Url, Name, Site Url,
        /// Total Size, Url, Web Title.
        /// </summary>
        public static List<DataGridHeader> GetFilesDataGridHeader()
        {
            var dataGridHeaders = FillAndGetDefaultValues();
            dataGridHeaders.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {Name = "Name",IsSelected = true},
                new DataGridHeader {Name = "Total Size",ControlType = SGFieldType.Size,IsSelected = true},
                new DataGridHeader {Name = "Url",IsSelected = true},
                new DataGridHeader {Name = "List Title",IsSelected = true},
                new DataGridHeader {Name = "List Url",IsSelected = true},
                new DataGridHeader {Name = "Web Title",IsSelected = true},
                new DataGridHeader {Name = "Site Url",IsSelected = true}
            }.OrderBy(s => s.Name));
            return dataGridHeaders;
        }

        /// <summary>
        /// Four headers: Site Name and Site Collection Url are IsSelected with CanEnable false, and
        /// Site Id and Web Id keep defaults. Sorting puts Site Collection Url before Site Id, which
        /// comes before Site Name, with Web Id last.
        /// </summary>
        public static List<DataGridHeader> GetSitesWithNoDocumentActivates()
        {
            var dataGridHeaders = FillAndGetDefaultValues();
            dataGridHeaders.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {
                            Name = "Site Name",
                            IsSelected = true,
                            CanEnable = false
                        },
                new DataGridHeader {
                            Name = "Site Collection Url",
                            IsSelected = true,
                            CanEnable = false
                        },
                new DataGridHeader {Name = "Site Id"},
                new DataGridHeader {Name = "Web Id"}
            }.OrderBy(s => s.Name));
            return dataGridHeaders;
        }

        /// <summary>
        /// Web Title, Site Url and Total Size are IsSelected, and Total Size is tagged Size. Site
        /// Id and Web Id keep defaults. The sorted order is Site Id, Site Url, Total Size, Web Id,
        /// Web Title.
        /// </summary>
        public static List<DataGridHeader> GetWebDefaultColumns()
        {
            var dataGridHeaders = FillAndGetDefaultValues();
            dataGridHeaders.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {Name = "Web Title",IsSelected = true},
                new DataGridHeader {Name = "Site Url",IsSelected = true},
                new DataGridHeader {Name = "Total Size",ControlType = SGFieldType.Size,IsSelected = true},
                new DataGridHeader {Name = "Site Id"},
                new DataGridHeader {Name = "Web Id"}
            }.OrderBy(s => s.Name));
            return dataGridHeaders;
        }

        /// <summary>
        /// Builds the same five headers with the same settings as GetWebDefaultColumns, as separate
        /// new objects. Editing one method's entries leaves the other's output unchanged.
        /// </summary>
        public static List<DataGridHeader> GetWebsBySize()
        {
            var dataGridHeaders = FillAndGetDefaultValues();
            dataGridHeaders.AddRange(new List<DataGridHeader>
            {
                new DataGridHeader {Name = "Web Title",IsSelected = true},
                new DataGridHeader {Name = "Site Url",IsSelected = true},
                new DataGridHeader {Name = "Total Size",ControlType = SGFieldType.Size,IsSelected = true},
                new DataGridHeader {Name = "Site Id"},
                new DataGridHeader {Name = "Web Id"}
            }.OrderBy(s => s.Name));
            return dataGridHeaders;
        }

        /// <summary>
        /// Filter choices, returned in written order so All comes first, and not combined with
        /// FillAndGetDefaultValues. DisplayName and ActualValue match for the first six entries.
        /// The last three pair a label with a different value, so code reading ActualValue sees
        /// ItemType, ObjectId or Operation rather than Activity On, Activity Path or Activity.
        /// </summary>
        public static ObservableCollection<ListItemModel> GetFilterColumnNames()
        {
            // A new collection is built on each call, so adding or removing entries does not carry
            // over to later calls.
            return new ObservableCollection<ListItemModel>
            {
                new ListItemModel{ DisplayName = "All", ActualValue = "All" },
                new ListItemModel{ DisplayName = "User", ActualValue = "User" },
                new ListItemModel{ DisplayName = "Site", ActualValue = "Site" },
                new ListItemModel{ DisplayName = "Web", ActualValue = "Web" },
                new ListItemModel{ DisplayName = "List", ActualValue = "List" },
                new ListItemModel{ DisplayName = "Files", ActualValue = "Files" },
                new ListItemModel{ DisplayName = "Activity On", ActualValue = "ItemType" },
                new ListItemModel{ DisplayName = "Activity Path", ActualValue = "ObjectId" },
                new ListItemModel{ DisplayName = "Activity", ActualValue = "Operation" }
            };
        }

        /// <summary>
        /// Group headers built without FillAndGetDefaultValues and without sorting: the
        /// Constant.SelectAll entry comes first and the rest keep the written order. The names
        /// match GetGroupWithHighestUsersColumns. Here, though, Has Highest Privileges and Is Owner
        /// Orphan are IsSelected and tagged YesNo, while that method leaves them unset.
        /// </summary>
        public static List<DataGridHeader> PrepareSMUserDataGridHeaders()
        {
            return new List<DataGridHeader>
            {
                new DataGridHeader { Name = Constant.SelectAll },
                new DataGridHeader {Name = "Group Name",IsSelected = true,CanEnable = false},
                new DataGridHeader {Name = "Description",IsSelected = true},
                new DataGridHeader {Name = "Users Count",IsSelected = true,CanEnable = false},
                new DataGridHeader {Name = "Owner",IsSelected = true,CanEnable = false},
                new DataGridHeader {Name = "Site Collection Url", IsSelected = true,CanEnable = false},
                new DataGridHeader {Name = "Allow Members Edit Membership", ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Allow Request To Join Leave", ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Allow Accept Request To Join Leave", ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Only Allow Members View Membership", ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Request To Join Leave Email Setting"},
                new DataGridHeader {Name = "Has Highest Privileges", IsSelected = true, ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Contains External Users", IsSelected = true, ControlType = SGFieldType.YesNo},
                new DataGridHeader {Name = "Is Owner Orphan", IsSelected = true, ControlType = SGFieldType.YesNo}
            };
        }
    }
}
