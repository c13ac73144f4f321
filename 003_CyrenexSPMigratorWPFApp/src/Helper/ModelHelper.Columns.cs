using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Helper
{
    public static partial class ModelHelper
    {
        #region Governance Filter Columns

        /// <summary>
        /// Columns of the activity (audit log) report and of the activity search grid. Activity,
        /// Activity Date, Activity On and User Name are locked on; ColumnIndex follows the order
        /// written. A new list is built on every call.
        /// </summary>
        private static List<DataGridHeader> GetActivityReportDefaultColumns()
        {
            return new List<DataGridHeader>()
            {
                new DataGridHeader("Activity", true, false, SGFieldType.MultiChoice, 0),
                new DataGridHeader("Activity Date", true, false, SGFieldType.DateTime, 1),
                new DataGridHeader("Activity On", true, false, SGFieldType.Choice, 2),
                new DataGridHeader("User Name", true, false, SGFieldType.Text, 3),
                new DataGridHeader("User Email", SGFieldType.Text, 4),
                new DataGridHeader("Site Url", true, SGFieldType.Text, 5),
                new DataGridHeader("Activity Path", true, SGFieldType.Text, 6),
                new DataGridHeader("Details", true, SGFieldType.Text, 7),
                new DataGridHeader("Is External User", SGFieldType.Yes_No, 8),
                new DataGridHeader("Record type", SGFieldType.Choice, 9),
                new DataGridHeader("IP Address", SGFieldType.Text, 10),
                new DataGridHeader("Workload", SGFieldType.Text, 11)
            };
        }

        /// <summary>Columns a content type report offers for filtering.</summary>
        private static List<DataGridHeader> GetContentTypeColumns()
        {
            return new List<DataGridHeader>()
            {
                new DataGridHeader("Name", true, false, SGFieldType.Text, 0),
                new DataGridHeader("Id", SGFieldType.Text, 1),
                new DataGridHeader("Group", true, SGFieldType.Choice, 2),
                new DataGridHeader("Description", SGFieldType.Text, 3),
                new DataGridHeader("Site Url", true, SGFieldType.Text, 4),
                new DataGridHeader("Fields Count", true, SGFieldType.Number, 5),
                new DataGridHeader("Hidden", SGFieldType.Yes_No, 6),
                new DataGridHeader("Read Only", SGFieldType.Yes_No, 7)
            };
        }

        /// <summary>Columns a site column report offers for filtering.</summary>
        private static List<DataGridHeader> GetSiteColumnColumns()
        {
            return new List<DataGridHeader>()
            {
                new DataGridHeader("Title", true, false, SGFieldType.Text, 0),
                new DataGridHeader("Internal Name", true, SGFieldType.Text, 1),
                new DataGridHeader("Type", true, SGFieldType.Choice, 2),
                new DataGridHeader("Group", true, SGFieldType.Choice, 3),
                new DataGridHeader("Site Url", true, SGFieldType.Text, 4),
                new DataGridHeader("Required", SGFieldType.Yes_No, 5),
                new DataGridHeader("Hidden", SGFieldType.Yes_No, 6)
            };
        }

        /// <summary>Columns a permission (role assignment) report offers for filtering.</summary>
        private static List<DataGridHeader> GetPermissionColumns()
        {
            return new List<DataGridHeader>()
            {
                new DataGridHeader("Principal Name", true, false, SGFieldType.Text, 0),
                new DataGridHeader("Principal type", true, SGFieldType.Enum, 1),
                new DataGridHeader("Permission Level", true, SGFieldType.Choice, 2),
                new DataGridHeader("Object Url", true, SGFieldType.Text, 3),
                new DataGridHeader("Object Type", true, SGFieldType.Choice, 4),
                new DataGridHeader("Site Url", SGFieldType.Text, 5),
                new DataGridHeader("Is Inherited", SGFieldType.Yes_No, 6)
            };
        }

        /// <summary>
        /// Gives each column its position in the list as ColumnIndex, so a column set built
        /// without indexes (or with stale ones) shows in the order its source wrote.
        /// </summary>
        private static void AssignColumnOrderBasedOnPosition(List<DataGridHeader> headers)
        {
            if (headers == null)
                return;
            for (var index = 0; index < headers.Count; index++)
                headers[index].ColumnIndex = index;
        }

        #endregion
    }
}
