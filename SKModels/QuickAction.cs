/*
 * Names the Security Manager quick actions; each member carries its tile text in a
 * DescriptionAttribute, so the shown label comes from the attribute, not from the member's name.
 */
using System.ComponentModel;

namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Security Manager quick actions; the description is the text shown on the action's tile.
    /// </summary>
    public enum QuickAction
    {
        /// <summary>
        /// No values are given, so members number from 0 in declaration order
        /// (PermissionsByTargetReport is 0, DeletedSites 22); inserting or reordering shifts every
        /// later number.
        /// </summary>
        [Description("Permissions by Target Report")]
        PermissionsByTargetReport,
        [Description("Permission Mapping by Target")]
        PermissionMappingByTarget,
        /// <summary>
        /// Here the tile text and the member name part ways: renaming AccessAccess changes no
        /// label, and editing the text changes no code that matches on the member.
        /// </summary>
        [Description("Access Report")]
        AccessAccess,
        [Description("Allow Access")]
        AccessAllow,
        [Description("Permission Dashboard")]
        AccessPermissionDashboard,
        [Description("Upload Permission Files for Import")]
        UploadAPermissionFilesForImport,
        [Description("Review Your Import")]
        ReviewYourImport,
        [Description("View History")]
        ViewHistory,
        [Description("View Report Tasks")]
        ViewReportTasks,
        [Description("View Mapping Tasks")]
        ViewMappingTasks,
        [Description("Modify Permissions")]
        ModifyPermissions,
        [Description("Import Permissions from CSV")]
        ImportPermissionCSV,
        [Description("View Mapping Report")]
        ViewMappingReport,
        [Description("Copy Permissions")]
        CopyPermissions,
        [Description("Export Permissions")]
        ExportPermissions,
        [Description("Clean Up Permissions")]
        CleanUpPermissions,
        [Description("Permissions Comparison")]
        PermissionsComparison,
        [Description("SharePoint 2010 Pre-Migration Inventory")]
        Sites2010PreMigrationInventory,
        [Description("SharePoint Site and Lists Inventory")]
        SPSiteAndListsInventory,
        [Description("File Share Inventory")]
        FileShareInventory,
        [Description("SharePoint Migration Assistant")]
        SPMigrationAssistant,
        [Description("My Downloads")]
        MyDownloads,
        /// <summary>
        /// Appending new actions after this one keeps the existing numbers intact.
        /// </summary>
        [Description("Deleted Sites")]
        DeletedSites
    }
}
