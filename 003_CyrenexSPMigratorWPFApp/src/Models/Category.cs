/*
 * Three categories, each with display text in a Description attribute; PermissionSummaryReports is
 * 0, the default.
 */
using System.ComponentModel;

namespace Cyrenex.SPMigrator.WPF.App.Models
{
    public enum Category
    {
        [Description("Permission Summary Reports")]
        PermissionSummaryReports,
        [Description("Manage Permissions")]
        ManagePermissions,
        [Description("Manage Sites")]
        ManageSites,
    }
}
