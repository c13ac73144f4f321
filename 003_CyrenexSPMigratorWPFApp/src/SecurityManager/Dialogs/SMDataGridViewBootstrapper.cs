/*
 * Seeds and refreshes the built-in grid views for each Security Manager grid. Initialize makes one
 * pass over thirteen grid kinds. If a grid's view file does not exist, it builds that grid's
 * default views and saves each one through SecurityManagerViewStore. If the file exists and that
 * grid's update flag in Constant is set, it reloads the stored built-in views and rebuilds any
 * whose stored version is below the one listed in Constant.BuiltInViewNameAndVersions. Each
 * builder makes one DataGridView with a single filter plus hidden, shown and group-by column
 * lists, which it takes from per-grid lists in Constant through four lookup helpers, and
 * GetDataGridViewById maps a grid kind and view id back to its builder so the update path can
 * recreate a view.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Extensions;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    /// <summary>
    /// The class declares no fields, so an instance carries no state. Everything it reads or writes
    /// lives in the saved view files and in Constant, so calling the public GetDataGridViewById on
    /// any new instance gives the same result.
    /// </summary>
    public class SMDataGridViewBootstrapper
    {
        /// <summary>
        /// Creates a temporary instance and runs the seeding pass once. Calling it again repeats
        /// every file check: grids whose files already exist are not seeded again, and their views
        /// are rebuilt only when the update flags and version numbers call for it.
        /// </summary>
        public static void Initialize()
        {
            new SMDataGridViewBootstrapper().StartPreparinBuiltInViews();
        }
        /// <summary>
        /// Every grid kind follows the same three-way rule. If the file is absent, all default
        /// views for that grid are saved one at a time in the order written. If the file is present
        /// and its update flag is set, outdated built-in views are refreshed. If the file is
        /// present and the flag is clear, nothing happens. Seeding never compares version numbers,
        /// and the refresh path only visits views already stored as built-in.
        /// </summary>
        private void StartPreparinBuiltInViews()
        {
            // File existence is the only test for first-time seeding. ManageGroups gets three
            // views: grouped by owner, grouped by site collection URL, and filtered to groups
            // whose members may not edit membership.
            if (!File.Exists(SKConstant.ManageGroupsGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetGroupByOwnerView(), GridViewFor.ManageGroups);
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteCollectioUrl(GridViewFor.ManageGroups), GridViewFor.ManageGroups);
                SecurityManagerViewStore.SaveDataGridView(GetOnlyGroupOwnerCanEditView(), GridViewFor.ManageGroups);
            }
            else if (Constant.IsManageGroupsViewsUpdated)
            {
                // Reached only when the file already exists. Whether any stored view is actually
                // rewritten depends on the version comparison inside UpdateBuiltInViews, not on
                // this flag alone.
                UpdateBuiltInViews(SKConstant.ManageGroupsGridViewFilePath, GridViewFor.ManageGroups);
            }

            // Administrators gets a group-by-site-collection view and an external-users filter
            // view. Both receive version number 1 from this call site, not a version constant.
            if (!File.Exists(SKConstant.AdministratorsGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteCollectionView(GridViewFor.Administrators, 1), GridViewFor.Administrators);
                SecurityManagerViewStore.SaveDataGridView(GetFilterByExternalUsersView(GridViewFor.Administrators, 1), GridViewFor.Administrators);
            }
            else if (Constant.IsAdministrtorsViewsUpdated)
            {
                UpdateBuiltInViews(SKConstant.AdministratorsGridViewFilePath, GridViewFor.Administrators);
            }

            // ExternalUsers gets a "Site Collection admins" filter view (Is Site Admin equal to
            // true) and a group-by-site-collection view. The first is stored under
            // FIlterByExternalUsersId, and for this grid GetDataGridViewById maps that id back to
            // the admins builder.
            if (!File.Exists(SKConstant.ExternalUsersGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetFilterByExternalAdminsView(GridViewFor.ExternalUsers, 1), GridViewFor.ExternalUsers);
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteCollectionView(GridViewFor.ExternalUsers, 1), GridViewFor.ExternalUsers);
            }
            else if (Constant.IsExternalUsersViewsUpdated)
            {
                UpdateBuiltInViews(SKConstant.ExternalUsersGridViewFilePath, GridViewFor.ExternalUsers);
            }

            // UserManagement gets the same pair of views as Administrators, built from the
            // UserManagement column lists through the helper switches.
            if (!File.Exists(SKConstant.UserManagementGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteCollectionView(GridViewFor.UserManagement, 1), GridViewFor.UserManagement);
                SecurityManagerViewStore.SaveDataGridView(GetFilterByExternalUsersView(GridViewFor.UserManagement, 1), GridViewFor.UserManagement);
            }
            else if (Constant.IsUserManagementViewsUpdated)
            {
                UpdateBuiltInViews(SKConstant.UserManagementGridViewFilePath, GridViewFor.UserManagement);
            }

            // DeadAccounts has a single view. The helper switches give it the same column and
            // filter lists as ExternalUsers.
            if (!File.Exists(SKConstant.DeadAccountsGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteCollectionView(GridViewFor.DeadAccounts, 1), GridViewFor.DeadAccounts);
            }
            else if (Constant.IsDeadAccountsViewsUpdated)
            {
                UpdateBuiltInViews(SKConstant.DeadAccountsGridViewFilePath, GridViewFor.DeadAccounts);
            }

            // AccessRequests gets three views. The first shows requests expiring in the next seven
            // days, the second groups by Site Url under ARGrpBySiteurlId, and the third groups by
            // Requested By.
            if (!File.Exists(SKConstant.AccessRequestsGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetExpiringInAWeekViewForAccessRequests(GridViewFor.AccessRequests), GridViewFor.AccessRequests);
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteUrlView(GridViewFor.AccessRequests, Constant.ARGrpBySiteurlId, 1), GridViewFor.AccessRequests);
                SecurityManagerViewStore.SaveDataGridView(GetGroupByRequestedPerson(GridViewFor.AccessRequests), GridViewFor.AccessRequests);
            }
            else if (Constant.IsAccessRequestsViewsUpdated)
            {
                UpdateBuiltInViews(SKConstant.AccessRequestsGridViewFilePath, GridViewFor.AccessRequests);
            }

            // GetGroupBySiteUrlView takes the view id as an argument, so each grid that uses it
            // stores its own id. For PermissionsLevels that id is PLGrpBySiteUrlId.
            if (!File.Exists(SKConstant.PermissionsLevelsGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteUrlView(GridViewFor.PermissionsLevels, Constant.PLGrpBySiteUrlId, 1), GridViewFor.PermissionsLevels);
            }
            else if (Constant.IsPermissionsLevelsViewsUpdated)
            {
                UpdateBuiltInViews(SKConstant.PermissionsLevelsGridViewFilePath, GridViewFor.PermissionsLevels);
            }

            // UniquePermissions gets three views: grouped by Site Url, grouped by Type, and
            // grouped through three nested levels of Site, List and Item URL.
            if (!File.Exists(SKConstant.UniquePermissionsGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteUrlView(GridViewFor.UniquePermissions, Constant.UPGrpBySiteUrlId, 1), GridViewFor.UniquePermissions);
                SecurityManagerViewStore.SaveDataGridView(GetGroupByTypeView(), GridViewFor.UniquePermissions);
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteObjectsView(GridViewFor.UniquePermissions, 1), GridViewFor.UniquePermissions);
            }
            else if (Constant.IsUniquePerissionsViewsUpdated)
            {
                UpdateBuiltInViews(SKConstant.UniquePermissionsGridViewFilePath, GridViewFor.UniquePermissions);
            }

            // UserMemberships gets a Site Url grouping under UMGrpBySiteUrlId and a grouping by
            // Member of Group.
            if (!File.Exists(SKConstant.UserMembershipsGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteUrlView(GridViewFor.UserMemberships, Constant.UMGrpBySiteUrlId, 1), GridViewFor.UserMemberships);
                SecurityManagerViewStore.SaveDataGridView(GetGroupByMemeberOfGroupView(GridViewFor.UserMemberships), GridViewFor.UserMemberships);
            }
            else if (Constant.IsUserMembershipsViewsUpdated)
            {
                UpdateBuiltInViews(SKConstant.UserMembershipsGridViewFilePath, GridViewFor.UserMemberships);
            }

            // CheckPermssions gets two filter views that test the same "Has Unique Permission"
            // field with opposite values, plus the nested site-objects grouping.
            if (!File.Exists(SKConstant.CheckPermssionsGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetUniquePermissionsObjectsOnly(), GridViewFor.CheckPermssions);
                SecurityManagerViewStore.SaveDataGridView(GetInheritingPermissionsObjectsOnly(), GridViewFor.CheckPermssions);
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteObjectsView(GridViewFor.CheckPermssions, 1), GridViewFor.CheckPermssions);
            }
            else if (Constant.IsCheckPermissionsViewsUpdated)
            {
                UpdateBuiltInViews(SKConstant.CheckPermssionsGridViewFilePath, GridViewFor.CheckPermssions);
            }

            // ExternalUserPermissions shares the CheckPermissions column lists through the
            // helpers. It gets the nested site-objects grouping and a User/Group grouping.
            if (!File.Exists(SKConstant.ExternalUserPermissionsGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteObjectsView(GridViewFor.ExternalUserPermissions, 1), GridViewFor.ExternalUserPermissions);
                SecurityManagerViewStore.SaveDataGridView(GetGroupByUser(), GridViewFor.ExternalUserPermissions);
            }
            else if (Constant.IsExternalUsersViewsUpdated)
            {
                // This branch is gated by IsExternalUsersViewsUpdated, the same flag tested for
                // the ExternalUsers file, so a single flag value governs the refresh of both
                // files.
                UpdateBuiltInViews(SKConstant.ExternalUserPermissionsGridViewFilePath, GridViewFor.ExternalUserPermissions);
            }

            // ShareLinks gets four views: anonymous link types, expired links, links expiring
            // within a week, and a Site/List/Item grouping.
            if (!File.Exists(SKConstant.ShareLinksGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetAnonymousLinkViewForShareLinks(), GridViewFor.ShareLinks);
                SecurityManagerViewStore.SaveDataGridView(GetExpiredView(), GridViewFor.ShareLinks);
                SecurityManagerViewStore.SaveDataGridView(GetExpiringInAWeekViewForShareLinks(), GridViewFor.ShareLinks);
                SecurityManagerViewStore.SaveDataGridView(GetGroupBySiteObjectsViewForShareLinks(), GridViewFor.ShareLinks);
            }
            else if (Constant.IsShareLinkViewsUpdated)
            {
                UpdateBuiltInViews(SKConstant.ShareLinksGridViewFilePath, GridViewFor.ShareLinks);
            }

            // AuditReports has one view, grouped by Event.
            if (!File.Exists(SKConstant.AuditReportsGridViewFilePath))
            {
                SecurityManagerViewStore.SaveDataGridView(GetGroupByAuditEventType(), GridViewFor.AuditReports);
            }
            else if (Constant.IsAuditReportsViewsUpdated)
            {
                UpdateBuiltInViews(SKConstant.AuditReportsGridViewFilePath, GridViewFor.AuditReports);
            }
        }
        /// <summary>
        /// Reads the grid's saved views from the given file, using the enum name from ToString as
        /// the second argument, and keeps only those flagged IsBuiltInView, so user-made views are
        /// never rebuilt. For example, a stored built-in view with VersionNo 1 is rebuilt when
        /// BuiltInViewNameAndVersions pairs its ViewId with 2. It is left as is when the listed
        /// value is 1 or lower, or when no entry has its id.
        /// </summary>
        private void UpdateBuiltInViews(string filePath, GridViewFor gridViewFor)
        {
            // The store is read once at this line. Only the IsBuiltInView test is deferred by
            // Where, and it runs as the loop pulls each view.
            IEnumerable<DataGridView> currentBuiltInViews = SecurityManagerViewStore.GetSavedDaatGridViews<SMDataGridViewInfo>(filePath, gridViewFor.ToString()).DataGridViews.Where(view => view.IsBuiltInView);
            foreach (var view in currentBuiltInViews)
            {
                // The test needs a matching key and a strictly greater value. With stored
                // VersionNo 3 and a listed value of 3, Any returns false and the view stays
                // unchanged.
                if (Constant.BuiltInViewNameAndVersions.Any(builtInView => builtInView.Key == view.ViewId && builtInView.Value > view.VersionNo))
                {
                    // The replacement comes from GetDataGridViewById, so the rebuilt view carries
                    // the builder's current filters, columns and version number. The extra
                    // arguments Guid.Empty and true are passed through to SaveDataGridView, whose
                    // handling of them decides what happens to the stored copy.
                    SecurityManagerViewStore.SaveDataGridView(GetDataGridViewById(gridViewFor, view.ViewId), gridViewFor, Guid.Empty, true);
                }
            }
        }
        /// <summary>
        /// Within each grid the ids are tested in the order written, and the last branch is a
        /// fallback: any id not tested explicitly, including one belonging to another grid, gets
        /// that grid's final view. AuditReports, DeadAccounts and PermissionsLevels ignore the id
        /// because each has a single builder. The method returns null only when the grid kind
        /// matches no case.
        /// </summary>
        public DataGridView GetDataGridViewById(GridViewFor gridView, Guid viewId)
        {
            switch (gridView)
            {
                case GridViewFor.ManageGroups:
                    {
                        // ManageOnlyGroupOwnersId is not tested here. It reaches the else branch
                        // and gets the owner-can-edit view, the same view seeding stored under
                        // that id.
                        if (viewId == Constant.ManageGroupByOwnerId) return GetGroupByOwnerView();
                        else if (viewId == Constant.ManageGroupBySiteColUrlId) return GetGroupBySiteCollectioUrl(gridView);
                        else return GetOnlyGroupOwnerCanEditView();
                    }
                case GridViewFor.ShareLinks:
                    {
                        // Three ShareLinks ids are tested explicitly. Any other id, including
                        // ARGrpBySiteObjId used by the ShareLinks grouping view, falls through to
                        // GetGroupBySiteObjectsViewForShareLinks.
                        if (viewId == Constant.ShareLinksAnonymousLinksId) return GetAnonymousLinkViewForShareLinks();
                        else if (viewId == Constant.SLExpiredId) return GetExpiredView();
                        else if (viewId == Constant.SLExpiringInAWeekId) return GetExpiringInAWeekViewForShareLinks();
                        else return GetGroupBySiteObjectsViewForShareLinks();
                    }
                case GridViewFor.AuditReports:
                    {
                        // One view per AuditReports grid, so any id gets the Event grouping.
                        return GetGroupByAuditEventType();
                    }
                case GridViewFor.CheckPermssions:
                    {
                        // These are separate if statements rather than else-if, but since each one
                        // returns, they behave the same. An id matching neither test gets the
                        // nested site-objects view at version 1.
                        if (viewId == Constant.GetCheckPermissionOnlyUniquePermissionsId) return GetUniquePermissionsObjectsOnly();
                        if (viewId == Constant.GetCheckPermissionOnlyInheritingPermissionsId) return GetInheritingPermissionsObjectsOnly();
                        return GetGroupBySiteObjectsView(GridViewFor.CheckPermssions, (1));
                    }
                case GridViewFor.ExternalUserPermissions:
                    {
                        // EUPGrpByUserId picks the User/Group grouping. Every other id, including
                        // the site-objects id, gets the nested site-objects view.
                        if (viewId == Constant.EUPGrpByUserId) return GetGroupByUser();
                        else return GetGroupBySiteObjectsView(GridViewFor.ExternalUserPermissions, 1);
                    }
                case GridViewFor.ExternalUsers:
                    {
                        // For this grid, FIlterByExternalUsersId maps to the Site Admin filter
                        // view, which matches what seeding stored under that id. Any other id gets
                        // the site-collection grouping.
                        if (viewId == Constant.FIlterByExternalUsersId) return GetFilterByExternalAdminsView(GridViewFor.ExternalUsers, 1);
                        else return GetGroupBySiteCollectionView(gridView, 1);
                    }
                case GridViewFor.Administrators:
                    {
                        // For Administrators, the same FIlterByExternalUsersId goes to the else
                        // branch and yields the Is External User filter view.
                        if (viewId == Constant.AdminOrExternalGrpBySiteCollId) return GetGroupBySiteCollectionView(gridView, 1);
                        else return GetFilterByExternalUsersView(gridView, 1);
                    }
                case GridViewFor.DeadAccounts:
                    {
                        // DeadAccounts has only the site-collection grouping, built at version 1.
                        return GetGroupBySiteCollectionView(gridView, 1);
                    }
                case GridViewFor.AccessRequests:
                    {
                        // ARExpiringInAWeekId is not tested explicitly. It reaches the else
                        // branch, which builds the seven-day expiry view.
                        if (viewId == Constant.ARGrpBySiteurlId) return GetGroupBySiteUrlView(gridView, Constant.ARGrpBySiteurlId, 1);
                        else if (viewId == Constant.ARGrpByPersonId) return GetGroupByRequestedPerson(gridView);
                        else return GetExpiringInAWeekViewForAccessRequests(gridView);
                    }
                case GridViewFor.UserManagement:
                    {
                        // Follows the same mapping as Administrators but builds against
                        // UserManagement lists. The site-collection id gives the grouping and any
                        // other id gives the external-users filter.
                        if (viewId == Constant.AdminOrExternalGrpBySiteCollId) return GetGroupBySiteCollectionView(GridViewFor.UserManagement, 1);
                        return GetFilterByExternalUsersView(GridViewFor.UserManagement, 1);
                    }
                case GridViewFor.PermissionsLevels:
                    {
                        // Only one PermissionsLevels view exists, so the id is ignored and
                        // PLGrpBySiteUrlId is always stamped on the result.
                        return GetGroupBySiteUrlView(GridViewFor.PermissionsLevels, Constant.PLGrpBySiteUrlId, 1);
                    }
                case GridViewFor.UniquePermissions:
                    {
                        // The nested site-objects view carries ARGrpBySiteObjId and reaches its
                        // builder through the else branch.
                        if (viewId == Constant.UPGrpBySiteUrlId) return GetGroupBySiteUrlView(GridViewFor.UniquePermissions, Constant.UPGrpBySiteUrlId, 1);
                        else if (viewId == Constant.SLExpiredId) return GetGroupByTypeView();
                        else return GetGroupBySiteObjectsView(GridViewFor.UniquePermissions, 1);
                    }
                case GridViewFor.UserMemberships:
                    {
                        // UMGrpBySiteUrlId gives the Site Url grouping. Any other id, including
                        // UMGrpByMemeberOfGroupId, gives the Member of Group grouping.
                        if (viewId == Constant.UMGrpBySiteUrlId) return GetGroupBySiteUrlView(GridViewFor.UserMemberships, Constant.UMGrpBySiteUrlId, 1);
                        else return GetGroupByMemeberOfGroupView(GridViewFor.UserMemberships);
                    }
            }
            // Reached only for a GridViewFor value that none of the cases above handles.
            return null;
        }
        /// <summary>
        /// Reads the ManageGroups lists from Constant directly rather than through the helper
        /// switches, which call the same Constant methods for this grid. The filter has no selected
        /// field or value, so it only supplies the field list and operator set for the user to fill
        /// in.
        /// </summary>
        private DataGridView GetGroupByOwnerView()
        {
            Filter ownerFilter = new Filter()
            {
                FilterValue = new FilterValue(),
                SMFields = new BindableCollection<SMField>(Constant.GetFilterColumnsForManageGroups())
            };
            // This call depends on the initializer above, which creates FilterValue. Every builder
            // in this file makes the same call on each filter it creates.
            ownerFilter.FilterValue.GenerateFilterOperators();

            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.ManageGroupByOwnerId,
                ViewName = "Group by owner",
                IsBuiltInView = true,
                VersionNo = Constant.ManageGroupByOwnerVersionNo,
                Filters = new BindableCollection<Filter>() { ownerFilter },
                HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForManageGroups()),
                SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForManageGroups()),
                SelectedGroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForManageGroups().Where(g => g.DisplayName.EqualInvariant("Owner")))
            };
            return dataGridView;
        }
        /// <summary>
        /// Although it takes a grid kind for its column lookups, it always stamps
        /// ManageGroupBySiteColUrlId and that id's version constant. In this file it is called only
        /// for ManageGroups. It groups by the column whose DisplayName equals "Site Collection Url"
        /// under EqualInvariant.
        /// </summary>
        private DataGridView GetGroupBySiteCollectioUrl(GridViewFor gridView)
        {
            Filter urlFilter = new Filter()
            {
                FilterValue = new FilterValue(),
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridView))
            };
            urlFilter.FilterValue.GenerateFilterOperators();

            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.ManageGroupBySiteColUrlId,
                ViewName = "Group by Site Collection Url",
                IsBuiltInView = true,
                VersionNo = Constant.ManageGroupBySiteColUrlVersionNo,
                Filters = new BindableCollection<Filter>() { urlFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridView)),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridView)),
                SelectedGroupByColumns = new BindableCollection<GroupBy>(GetGroupByColumns(gridView).Where(g => g.DisplayName.EqualInvariant("Site Collection Url")))
            };
            return dataGridView;
        }
        /// <summary>
        /// The filter tests "Allow Members Edit Membership" for equality with false. That column is
        /// removed from the hidden list and appended to the shown list, so the filtered field stays
        /// visible. Grouping is left empty.
        /// </summary>
        private DataGridView GetOnlyGroupOwnerCanEditView()
        {
            Filter ownerFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(Constant.GetFilterColumnsForManageGroups()),
                FilterValue = new FilterValue()
            };
            // FirstOrDefault leaves SelectedField null when no filter column has this ColumnName.
            // Nothing here checks for that case.
            ownerFilter.SelectedField = ownerFilter.SMFields.FirstOrDefault(s => s.ColumnName.EqualInvariant("Allow Members Edit Membership"));
            ownerFilter.FilterValue.GenerateFilterOperators();
            // The operator is assigned after GenerateFilterOperators, so it is the final value no
            // matter what that call sets.
            ownerFilter.FilterValue.FilterOperator = FilterOperator.IsEqualTo;
            ownerFilter.FilterValue.ControlType = ControlType.TrueFalse;
            // The value is stored as the string "false", matching the TrueFalse control type
            // chosen on the line above.
            ownerFilter.FilterValue.FilterFieldValue = "false";
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.ManageOnlyGroupOwnersId,
                ViewName = "Only Group Owner Can Edit Groups",
                IsBuiltInView = true,
                VersionNo = Constant.ManageOnlyGroupOwnersVersionNo,
                Filters = new BindableCollection<Filter>() { ownerFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(GridViewFor.ManageGroups, new List<string>() { "Allow Members Edit Membership" })),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(GridViewFor.ManageGroups, null, new List<string>() { "Allow Members Edit Membership" })),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
            };
            return dataGridView;
        }
        /// <summary>
        /// Static, and it takes its version from the caller, which passes 1 everywhere in this
        /// file. Every grid gets the same ViewId, FIlterByExternalUsersId.
        /// </summary>
        private static DataGridView GetFilterByExternalUsersView(GridViewFor gridView, int versionNo)
        {
            Filter externalUserFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridView)),
                FilterValue = new FilterValue()
            };
            // The filter field is "Is External User", and the same column is moved from hidden to
            // shown further down.
            externalUserFilter.SelectedField = externalUserFilter.SMFields.FirstOrDefault(s => s.ColumnName.EqualInvariant("Is External User"));
            externalUserFilter.FilterValue.GenerateFilterOperators();
            externalUserFilter.FilterValue.FilterOperator = FilterOperator.IsEqualTo;
            externalUserFilter.FilterValue.ControlType = ControlType.TrueFalse;
            // The value is the string "true", compared with IsEqualTo, so only rows flagged as
            // external users match.
            externalUserFilter.FilterValue.FilterFieldValue = "true";
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.FIlterByExternalUsersId,
                ViewName = "External users",
                IsBuiltInView = true,
                VersionNo = versionNo,
                Filters = new BindableCollection<Filter>() { externalUserFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridView, new List<string>() { "Is External User" })),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridView, null, new List<string>() { "Is External User" })),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
            };
            return dataGridView;
        }
        /// <summary>
        /// This view is stamped with the same FIlterByExternalUsersId as the external-users filter
        /// view, but no grid seeded in this file stores both views. The filter tests "Is Site
        /// Admin" equal to true and moves that column into the shown list.
        /// </summary>
        private static DataGridView GetFilterByExternalAdminsView(GridViewFor gridView, int versionNo)
        {
            Filter externalUserFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridView)),
                FilterValue = new FilterValue()
            };
            externalUserFilter.SelectedField = externalUserFilter.SMFields.FirstOrDefault(s => s.ColumnName.EqualInvariant("Is Site Admin"));
            externalUserFilter.FilterValue.GenerateFilterOperators();
            externalUserFilter.FilterValue.FilterOperator = FilterOperator.IsEqualTo;
            externalUserFilter.FilterValue.ControlType = ControlType.TrueFalse;
            externalUserFilter.FilterValue.FilterFieldValue = "true";
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.FIlterByExternalUsersId,
                ViewName = "Site Collection admins",
                IsBuiltInView = true,
                VersionNo = versionNo,
                Filters = new BindableCollection<Filter>() { externalUserFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridView, new List<string>() { "Is Site Admin" })),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridView, null, new List<string>() { "Is Site Admin" })),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
            };
            return dataGridView;
        }
        /// <summary>
        /// Filters CheckPermssions rows where "Has Unique Permission" equals true. The column moved
        /// from hidden to shown is "Is External User", not the filtered field. The version comes
        /// from its own Constant entry.
        /// </summary>
        private static DataGridView GetUniquePermissionsObjectsOnly()
        {
            var gridView = GridViewFor.CheckPermssions;
            Filter uniquePermissionFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridView)),
                FilterValue = new FilterValue()
            };
            uniquePermissionFilter.SelectedField = uniquePermissionFilter.SMFields.FirstOrDefault(s => s.ColumnName.EqualInvariant("Has Unique Permission"));
            uniquePermissionFilter.FilterValue.GenerateFilterOperators();
            uniquePermissionFilter.FilterValue.FilterOperator = FilterOperator.IsEqualTo;
            uniquePermissionFilter.FilterValue.ControlType = ControlType.TrueFalse;
            // The string "true" here is the only filter difference from
            // GetInheritingPermissionsObjectsOnly, which uses "false".
            uniquePermissionFilter.FilterValue.FilterFieldValue = "true";
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.GetCheckPermissionOnlyUniquePermissionsId,
                ViewName = "Show unique permissions only",
                IsBuiltInView = true,
                VersionNo = Constant.GetCheckPermissionOnlyUniquePermissionsVersionNo,
                Filters = new BindableCollection<Filter>() { uniquePermissionFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridView, new List<string>() { "Is External User" })),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridView, null, new List<string>() { "Is External User" })),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
            };
            return dataGridView;
        }
        /// <summary>
        /// This builder is identical to GetUniquePermissionsObjectsOnly apart from the value
        /// "false", its ViewId, name and version constant. The same column is hidden and shown.
        /// </summary>
        private static DataGridView GetInheritingPermissionsObjectsOnly()
        {
            var gridView = GridViewFor.CheckPermssions;
            Filter uniquePermissionFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridView)),
                FilterValue = new FilterValue()
            };
            uniquePermissionFilter.SelectedField = uniquePermissionFilter.SMFields.FirstOrDefault(s => s.ColumnName.EqualInvariant("Has Unique Permission"));
            uniquePermissionFilter.FilterValue.GenerateFilterOperators();
            uniquePermissionFilter.FilterValue.FilterOperator = FilterOperator.IsEqualTo;
            uniquePermissionFilter.FilterValue.ControlType = ControlType.TrueFalse;
            uniquePermissionFilter.FilterValue.FilterFieldValue = "false";
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.GetCheckPermissionOnlyInheritingPermissionsId,
                ViewName = "Show inheriting permissions only",
                IsBuiltInView = true,
                VersionNo = Constant.GetCheckPermissionOnlyInheritingPermissionsVersionNo,
                Filters = new BindableCollection<Filter>() { uniquePermissionFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridView, new List<string>() { "Is External User" })),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridView, null, new List<string>() { "Is External User" })),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
            };
            return dataGridView;
        }
        /// <summary>
        /// An empty filter, with grouping by the "Member of Group" column. It is always stamped
        /// with UMGrpByMemeberOfGroupId, whatever grid it is built for.
        /// </summary>
        private DataGridView GetGroupByMemeberOfGroupView(GridViewFor gridViewFor)
        {
            Filter memberOfGroupFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridViewFor)),
                FilterValue = new FilterValue()
            };
            memberOfGroupFilter.FilterValue.GenerateFilterOperators();
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.UMGrpByMemeberOfGroupId,
                ViewName = "Group by Member of Group",
                VersionNo = Constant.UMGrpByMemeberOfGroupVersionNo,
                IsBuiltInView = true,
                Filters = new BindableCollection<Filter>() { memberOfGroupFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridViewFor)),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridViewFor)),
                SelectedGroupByColumns = new BindableCollection<GroupBy>(GetGroupByColumns(gridViewFor).Where(g => g.DisplayName.EqualInvariant("Member of Group")))
            };
            return dataGridView;
        }
        /// <summary>
        /// Used for Administrators, ExternalUsers, UserManagement and DeadAccounts, and it stamps
        /// the same AdminOrExternalGrpBySiteCollId on each. Since they live in separate files keyed
        /// by grid, one id per file is enough. Grouping uses "Site Collection Url".
        /// </summary>
        private DataGridView GetGroupBySiteCollectionView(GridViewFor gridViewFor, int versionNo)
        {
            Filter urlFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridViewFor)),
                FilterValue = new FilterValue()
            };
            urlFilter.FilterValue.GenerateFilterOperators();
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.AdminOrExternalGrpBySiteCollId,
                ViewName = "Group by Site Collection",
                VersionNo = versionNo,
                IsBuiltInView = true,
                Filters = new BindableCollection<Filter>() { urlFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridViewFor)),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridViewFor)),
                SelectedGroupByColumns = new BindableCollection<GroupBy>(GetGroupByColumns(gridViewFor).Where(g => g.DisplayName.EqualInvariant("Site Collection Url")))
            };
            return dataGridView;
        }
        /// <summary>
        /// Groups through three levels in this order: Site Url, then List Url, then Item Url. It
        /// stamps ARGrpBySiteObjId whatever grid it is built for.
        /// </summary>
        private DataGridView GetGroupBySiteObjectsView(GridViewFor gridViewFor, int versionNo)
        {
            Filter urlFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridViewFor)),
                FilterValue = new FilterValue()
            };
            urlFilter.FilterValue.GenerateFilterOperators();

            // The group-by list is fetched once so all three lookups below search the same list. A
            // name that is not found adds a null entry to SelectedGroupByColumns, because
            // FirstOrDefault returns null.
            var columns = GetGroupByColumns(gridViewFor);
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.ARGrpBySiteObjId,
                ViewName = "Group by Site Objects",
                IsBuiltInView = true,
                VersionNo = versionNo,
                Filters = new BindableCollection<Filter>() { urlFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridViewFor)),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridViewFor)),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
                {
                    columns.FirstOrDefault(g => g.DisplayName.EqualInvariant("Site Url")),
                    columns.FirstOrDefault(g => g.DisplayName.EqualInvariant("List Url")),
                    columns.FirstOrDefault(g => g.DisplayName.EqualInvariant("Item Url"))
                }
            };
            return dataGridView;
        }
        /// <summary>
        /// The caller supplies the view id, so PermissionsLevels, UniquePermissions,
        /// UserMemberships and AccessRequests each keep their own Site Url grouping id. Where keeps
        /// every match for "Site Url", so no match gives an empty grouping.
        /// </summary>
        private DataGridView GetGroupBySiteUrlView(GridViewFor gridViewFor, Guid viewId, int versionNo)
        {
            Filter urlFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridViewFor)),
                FilterValue = new FilterValue()
            };
            urlFilter.FilterValue.GenerateFilterOperators();

            DataGridView dataGridView = new DataGridView()
            {
                ViewId = viewId,
                ViewName = "Group by Site Url",
                IsBuiltInView = true,
                VersionNo = versionNo,
                Filters = new BindableCollection<Filter>() { urlFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridViewFor)),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridViewFor)),
                SelectedGroupByColumns = new BindableCollection<GroupBy>(GetGroupByColumns(gridViewFor).Where(g => g.DisplayName.EqualInvariant("Site Url")))
            };
            return dataGridView;
        }
        /// <summary>
        /// Groups by "Requested By" and moves that column from the hidden list to the shown list,
        /// so the grouping key is visible.
        /// </summary>
        private DataGridView GetGroupByRequestedPerson(GridViewFor gridViewFor)
        {
            Filter requestedPersonFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridViewFor)),
                FilterValue = new FilterValue()
            };
            requestedPersonFilter.FilterValue.GenerateFilterOperators();
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.ARGrpByPersonId,
                ViewName = "Group by Requested Person",
                IsBuiltInView = true,
                VersionNo = Constant.ARGrpByPersonVersionNo,
                Filters = new BindableCollection<Filter>() { requestedPersonFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridViewFor, new List<string>() { "Requested By" })),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridViewFor, null, new List<string>() { "Requested By" })),
                SelectedGroupByColumns = new BindableCollection<GroupBy>(GetGroupByColumns(gridViewFor).Where(g => g.DisplayName.EqualInvariant("Requested By")))
            };
            return dataGridView;
        }
        /// <summary>
        /// No FilterOperator is assigned. Selection relies on the NextSevenDays time span shown
        /// through a DatepickerWithDuration control, and the operator keeps whatever value
        /// GenerateFilterOperators leaves.
        /// </summary>
        private DataGridView GetExpiringInAWeekViewForAccessRequests(GridViewFor gridViewFor)
        {
            Filter expiringFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridViewFor)),
                FilterValue = new FilterValue()
            };
            expiringFilter.FilterValue.GenerateFilterOperators();
            // SelectedField is set after GenerateFilterOperators here, the reverse of the order
            // used by the true/false builders.
            expiringFilter.SelectedField = expiringFilter.SMFields.FirstOrDefault(s => s.ColumnName.EqualInvariant("Expires"));
            expiringFilter.FilterValue.SelectedTimeSpanFilter = GridViewTimeSpanFilter.NextSevenDays;
            expiringFilter.FilterValue.ControlType = ControlType.DatepickerWithDuration;

            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.ARExpiringInAWeekId,
                ViewName = "Expiring in a week",
                IsBuiltInView = true,
                VersionNo = Constant.ARExpiringInAWeekVersionNo,
                Filters = new BindableCollection<Filter>() { expiringFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridViewFor, new List<string>() { "Expires" })),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridViewFor, null, new List<string>() { "Expires" })),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
            };
            return dataGridView;
        }
        /// <summary>
        /// The grouping names here are "Site", "List" and "Item", unlike the "… Url" names that
        /// GetGroupBySiteObjectsView looks for. ShareLinks has its own group-by list. The ViewId is
        /// ARGrpBySiteObjId, but the version comes from SLGrpBySiteObjectsVersionNo.
        /// </summary>
        private DataGridView GetGroupBySiteObjectsViewForShareLinks()
        {
            var gridView = GridViewFor.ShareLinks;
            Filter urlFilter = new Filter() { SMFields = new BindableCollection<SMField>(GetFilterColumns(gridView)), FilterValue = new FilterValue() };
            urlFilter.FilterValue.GenerateFilterOperators();

            // As in GetGroupBySiteObjectsView, a missing name puts a null into the three-item
            // grouping collection.
            var columns = GetGroupByColumns(gridView);
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.ARGrpBySiteObjId,
                ViewName = "Group by Site Objects",
                IsBuiltInView = true,
                VersionNo = Constant.SLGrpBySiteObjectsVersionNo,
                Filters = new BindableCollection<Filter>() { urlFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridView)),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridView)),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
                {
                    columns.FirstOrDefault(g => g.DisplayName.EqualInvariant("Site")),
                    columns.FirstOrDefault(g => g.DisplayName.EqualInvariant("List")),
                    columns.FirstOrDefault(g => g.DisplayName.EqualInvariant("Item"))
                }
            };
            return dataGridView;
        }
        private DataGridView GetExpiredView()
        {
            var gridView = GridViewFor.ShareLinks;
            Filter expirationDateFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridView)),
                FilterValue = new FilterValue()
            };
            expirationDateFilter.FilterValue.GenerateFilterOperators();
            expirationDateFilter.SelectedField = expirationDateFilter.SMFields.FirstOrDefault(s => s.ColumnName.EqualInvariant("Expiration"));
            expirationDateFilter.FilterValue.FilterOperator = FilterOperator.IsNotNull;
            expirationDateFilter.FilterValue.LogicalOperator = LogicalOperator.And;
            // This is the filter placed in the view: Expiration LessThan the Today time span,
            // shown with a date picker, so only links whose expiration falls before today match.
            Filter expiredFilter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns(gridView)),
                FilterValue = new FilterValue()
            };
            expiredFilter.FilterValue.GenerateFilterOperators();
            expiredFilter.SelectedField = expiredFilter.SMFields.FirstOrDefault(s => s.ColumnName.EqualInvariant("Expiration"));
            expiredFilter.FilterValue.SelectedTimeSpanFilter = GridViewTimeSpanFilter.Today;
            expiredFilter.FilterValue.FilterOperator = FilterOperator.LessThan;
            expiredFilter.FilterValue.ControlType = ControlType.DatepickerWithDuration;
            // The "Expiration" column moves from hidden to shown so the dates the filter tests are
            // visible.
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.SLExpiredId,
                ViewName = "Exprired links",
                IsBuiltInView = true,
                VersionNo = Constant.SLExpiredVersionNumber,
                Filters = new BindableCollection<Filter>() { expiredFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridView, new List<string>() { "Expiration" })),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridView, null, new List<string>() { "Expiration" })),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
            };
            return dataGridView;
        }
        /// <summary>
        /// Mirrors the AccessRequests seven-day view, but uses the "Expiration" field, the
        /// ShareLinks lists and the ShareLinks id and version constants. Again, no operator is
        /// assigned.
        /// </summary>
        private DataGridView GetExpiringInAWeekViewForShareLinks()
        {
            var gridView = GridViewFor.ShareLinks;
            Filter expiringFilter = new Filter() { SMFields = new BindableCollection<SMField>(GetFilterColumns(gridView)), FilterValue = new FilterValue() };
            expiringFilter.FilterValue.GenerateFilterOperators();
            expiringFilter.SelectedField = expiringFilter.SMFields.FirstOrDefault(s => s.ColumnName.EqualInvariant("Expiration"));
            expiringFilter.FilterValue.SelectedTimeSpanFilter = GridViewTimeSpanFilter.NextSevenDays;
            expiringFilter.FilterValue.ControlType = ControlType.DatepickerWithDuration;

            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.SLExpiringInAWeekId,
                ViewName = "Expiring in a week",
                IsBuiltInView = true,
                VersionNo = Constant.SLExpiringInAWeekVersionNo,
                Filters = new BindableCollection<Filter>() { expiringFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridView, new List<string>() { "Expiration" })),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridView, null, new List<string>() { "Expiration" })),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
            };
            return dataGridView;
        }
        /// <summary>
        /// A multi-select filter on "Link Type" with six anonymous link-type strings and the
        /// DisplayNoEquals operator. Column lists are the ShareLinks defaults, with no columns
        /// moved.
        /// </summary>
        private DataGridView GetAnonymousLinkViewForShareLinks()
        {
            var gridView = GridViewFor.ShareLinks;
            Filter linkTypeFilter = new Filter() { SMFields = new BindableCollection<SMField>(GetFilterColumns(gridView)), FilterValue = new FilterValue() };
            linkTypeFilter.FilterValue.GenerateFilterOperators();
            linkTypeFilter.SelectedField = linkTypeFilter.SMFields.FirstOrDefault(s => s.ColumnName.EqualInvariant("Link Type"));
            var linkTypes = new List<string>()
            {
                 "Anonymous Edit", "Anonymous Edit With Password", "Anonymous View", "Anonymous View With Password" ,"Anonymous View Only", "Anonymous View Only With Password"
            };
            // Each string becomes one combo-box item whose DataItem and Id are both that string,
            // so six items are selected.
            linkTypeFilter.FilterValue.SelectedFieldValues = new ObservableCollection<MultiSelectComboBoxItem>(linkTypes.Select(s => new MultiSelectComboBoxItem()
            {
                DataItem = s,
                Id = s
            }));
            linkTypeFilter.FilterValue.FilterOperator = FilterOperator.DisplayNoEquals;
            linkTypeFilter.FilterValue.ControlType = ControlType.MultiSelectComboBox;

            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.ShareLinksAnonymousLinksId,
                ViewName = "Anonymous Link Types",
                IsBuiltInView = true,
                VersionNo = Constant.ShareLinksAnonymousLinksVersionNo,
                Filters = new BindableCollection<Filter>() { linkTypeFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridView)),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridView)),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
            };
            return dataGridView;
        }
        /// <summary>
        /// Reads the AuditReports lists straight from Constant, the same methods the helper
        /// switches call for this grid. It groups by the column whose DisplayName is "Event".
        /// </summary>
        private DataGridView GetGroupByAuditEventType()
        {
            Filter eventTypeFilter = new Filter()
            {
                FilterValue = new FilterValue(),
                SMFields = new BindableCollection<SMField>(Constant.GetFilterColumnsForAuditReports())
            };
            eventTypeFilter.FilterValue.GenerateFilterOperators();

            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.AuditReportsByEventId,
                ViewName = "Group by Event",
                IsBuiltInView = true,
                VersionNo = Constant.AuditReportsGroupByEventVersionNo,
                Filters = new BindableCollection<Filter>() { eventTypeFilter },
                HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForAuditReports()),
                SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForAuditReports()),
                SelectedGroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForAuditReports().Where(g => g.DisplayName.EqualInvariant("Event")))
            };
            return dataGridView;
        }
        /// <summary>
        /// UniquePermissions view grouped by "Type", with an empty filter. It is stored under
        /// SLExpiredId (UPGrpByTypeId repeats UPGrpBySiteUrlId), and GetDataGridViewById returns
        /// it for that id.
        /// </summary>
        private DataGridView GetGroupByTypeView()
        {
            var gridView = GridViewFor.UniquePermissions;
            Filter expiringFilter = new Filter() { SMFields = new BindableCollection<SMField>(GetFilterColumns(gridView)), FilterValue = new FilterValue() };
            expiringFilter.FilterValue.GenerateFilterOperators();

            var columns = GetGroupByColumns(gridView);
            // Grouping uses the "Type" column, and the version is the literal 1, not a Constant
            // value. If "Type" is missing, the one-item grouping collection holds null.
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.SLExpiredId,
                ViewName = "Group by type",
                IsBuiltInView = true,
                VersionNo = 1,
                Filters = new BindableCollection<Filter>() { expiringFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridView)),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridView)),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
                {
                    columns.FirstOrDefault(g => g.DisplayName.EqualInvariant("Type"))
                }
            };
            return dataGridView;
        }
        /// <summary>
        /// Builds with ExternalUserPermissions, which the helpers route to the CheckPermissions
        /// lists. It groups by "User/Group" with an empty filter.
        /// </summary>
        private DataGridView GetGroupByUser()
        {
            var gridView = GridViewFor.ExternalUserPermissions;
            Filter expiringFilter = new Filter() { SMFields = new BindableCollection<SMField>(GetFilterColumns(gridView)), FilterValue = new FilterValue() };
            expiringFilter.FilterValue.GenerateFilterOperators();

            var columns = GetGroupByColumns(gridView);
            DataGridView dataGridView = new DataGridView()
            {
                ViewId = Constant.EUPGrpByUserId,
                ViewName = "Group by user",
                IsBuiltInView = true,
                VersionNo = Constant.EUPGrpByUserVersionNo,
                Filters = new BindableCollection<Filter>() { expiringFilter },
                HideColumnNames = new BindableCollection<string>(GetHiddenDefaultColumns(gridView)),
                SelectedColumnNames = new BindableCollection<string>(GetDefaultColumns(gridView)),
                SelectedGroupByColumns = new BindableCollection<GroupBy>()
                {
                    columns.FirstOrDefault(g => g.DisplayName.EqualInvariant("User/Group"))
                }
            };
            return dataGridView;
        }
        /// <summary>
        /// Starts from the grid's hidden-column list, removes the names in columnsTobeRemove, then
        /// appends columnsToAdd. For example, a hidden list of three names that includes "Expires",
        /// with "Expires" removed, returns the other two. The builders in this file only ever
        /// remove names here.
        /// </summary>
        private static List<string> GetHiddenDefaultColumns(GridViewFor gridView, List<string> columnsTobeRemove = null, List<string> columnsToAdd = null)
        {
            // A grid kind with no case keeps this empty list, so the view hides nothing.
            List<string> columnNames = new List<string>();
            switch (gridView)
            {
                case GridViewFor.ShareLinks:
                    columnNames = Constant.GetDefaultHideColumnsForSharingLinks();
                    break;
                case GridViewFor.AuditReports:
                    columnNames = Constant.GetDefaultHideColumnsForAuditReports();
                    break;
                // CheckPermssions and ExternalUserPermissions share one list, and ExternalUsers
                // and DeadAccounts share another. The same pairing appears in all four helpers.
                case GridViewFor.CheckPermssions:
                case GridViewFor.ExternalUserPermissions:
                    columnNames = Constant.GetDefaultHideColumnsForCheckPermissions();
                    break;
                case GridViewFor.ExternalUsers:
                case GridViewFor.DeadAccounts:
                    columnNames = Constant.GetDefaultHideColumnsForExternalUsers();
                    break;
                case GridViewFor.Administrators:
                    columnNames = Constant.GetDefaultHideColumnsForAdministrators();
                    break;
                case GridViewFor.UserManagement:
                    columnNames = Constant.GetDefaultHideColumnsForUserManagement();
                    break;
                case GridViewFor.ManageGroups:
                    columnNames = Constant.GetDefaultHideColumnsForManageGroups();
                    break;
                case GridViewFor.AccessRequests:
                    columnNames = Constant.GetDefaultHideColumnsForAccessRequests();
                    break;
                case GridViewFor.PermissionsLevels:
                    columnNames = Constant.GetDefaultHideColumnsForPermissionLevels();
                    break;
                case GridViewFor.UniquePermissions:
                    columnNames = Constant.GetDefaultHideColumnsForUniquePermissions();
                    break;
                case GridViewFor.UserMemberships:
                    columnNames = Constant.GetDefaultHideColumnsForUserMemberships();
                    break;
            }
            var hiddenColumns = columnNames;
            // Except builds a new list and also drops duplicate names, because it returns distinct
            // elements. Without a removal list, the list from Constant is used as it is.
            if (columnsTobeRemove != null)
                columnNames = hiddenColumns.Except(columnsTobeRemove).ToList();
            // AddRange appends to whichever list the earlier steps produced. When nothing was
            // removed, that is the list Constant returned.
            if (columnsToAdd != null)
                columnNames.AddRange(columnsToAdd);
            return columnNames;
        }
        /// <summary>
        /// Works the same way as GetHiddenDefaultColumns, but on the shown columns. Callers here
        /// pass null for removal and a list to add. For example, adding "Expires" to a shown list
        /// of five names returns six, with "Expires" last.
        /// </summary>
        private static List<string> GetDefaultColumns(GridViewFor gridView, List<string> columnsTobeRemove = null, List<string> columnsToAdd = null)
        {
            List<string> columnNames = new List<string>();
            switch (gridView)
            {
                case GridViewFor.ShareLinks:
                    columnNames = Constant.GetDefaultColumnsForSharingLinks();
                    break;
                case GridViewFor.AuditReports:
                    columnNames = Constant.GetDefaultColumnsForAuditReports();
                    break;
                case GridViewFor.CheckPermssions:
                case GridViewFor.ExternalUserPermissions:
                    columnNames = Constant.GetDefaultColumnsForCheckPermissions();
                    break;
                case GridViewFor.ExternalUsers:
                case GridViewFor.DeadAccounts:
                    columnNames = Constant.GetDefaultColumnsForExternalUsers();
                    break;
                case GridViewFor.Administrators:
                    columnNames = Constant.GetDefaultColumnsForAdministrators();
                    break;
                case GridViewFor.UserManagement:
                    columnNames = Constant.GetDefaultColumnsForUserManagement();
                    break;
                case GridViewFor.ManageGroups:
                    columnNames = Constant.GetDefaultColumnsForManageGroups();
                    break;
                case GridViewFor.AccessRequests:
                    columnNames = Constant.GetDefaultColumnsForAccessRequests();
                    break;
                case GridViewFor.PermissionsLevels:
                    columnNames = Constant.GetDefaultColumnsForPermissionLevels();
                    break;
                case GridViewFor.UniquePermissions:
                    columnNames = Constant.GetDefaultColumnsForUniquePermissions();
                    break;
                case GridViewFor.UserMemberships:
                    columnNames = Constant.GetDefaultColumnsForUserMemberships();
                    break;
            }
            var defaultColumns = columnNames;
            // Skipped for every call in this file, since each caller passes null as the second
            // argument.
            if (columnsTobeRemove != null)
                columnNames = defaultColumns.Except(columnsTobeRemove).ToList();
            if (columnsToAdd != null)
                columnNames.AddRange(columnsToAdd);
            return columnNames;
        }
        /// <summary>
        /// Returns the filter field list for the grid kind, which the builders wrap in each
        /// Filter's SMFields. A grid kind with no case gets an empty list, so any FirstOrDefault
        /// search on SMFields then yields null.
        /// </summary>
        private static List<SMField> GetFilterColumns(GridViewFor gridView)
        {
            List<SMField> columns = new List<SMField>();
            switch (gridView)
            {
                case GridViewFor.ShareLinks:
                    columns = Constant.GetFilterColumnsForSharingLinks();
                    break;
                case GridViewFor.AuditReports:
                    columns = Constant.GetFilterColumnsForAuditReports();
                    break;
                case GridViewFor.CheckPermssions:
                case GridViewFor.ExternalUserPermissions:
                    columns = Constant.GetFilterColumnsForCheckPermissions();
                    break;
                case GridViewFor.ExternalUsers:
                case GridViewFor.DeadAccounts:
                    columns = Constant.GetFilterColumnsForExternalUsers();
                    break;
                case GridViewFor.Administrators:
                    columns = Constant.GetFilterColumnsForAdministrators();
                    break;
                case GridViewFor.UserManagement:
                    columns = Constant.GetFilterColumnsForUserManagement();
                    break;
                case GridViewFor.ManageGroups:
                    columns = Constant.GetFilterColumnsForManageGroups();
                    break;
                case GridViewFor.AccessRequests:
                    columns = Constant.GetFilterColumnsForAccessRequests();
                    break;
                case GridViewFor.PermissionsLevels:
                    columns = Constant.GetFilterColumnsForPermissionLevels();
                    break;
                case GridViewFor.UniquePermissions:
                    columns = Constant.GetFilterColumnsForUniquePermissions();
                    break;
                case GridViewFor.UserMemberships:
                    columns = Constant.GetFilterColumnsForUserMemberships();
                    break;
            }
            return columns;
        }
        /// <summary>
        /// Returns the group-by options for the grid kind. Builders select from them by
        /// DisplayName: Where gives an empty grouping when nothing matches, while FirstOrDefault
        /// inside a collection initializer adds a null entry.
        /// </summary>
        private static List<GroupBy> GetGroupByColumns(GridViewFor gridView)
        {
            List<GroupBy> columns = new List<GroupBy>();
            switch (gridView)
            {
                case GridViewFor.ShareLinks:
                    columns = Constant.GetGroupByColumnsForSharingLinks();
                    break;
                case GridViewFor.AuditReports:
                    columns = Constant.GetGroupByColumnsForAuditReports();
                    break;
                case GridViewFor.CheckPermssions:
                case GridViewFor.ExternalUserPermissions:
                    columns = Constant.GetGroupByColumnsForCheckPermissions();
                    break;
                case GridViewFor.ExternalUsers:
                case GridViewFor.DeadAccounts:
                    columns = Constant.GetGroupByColumnsForExternalUsers();
                    break;
                case GridViewFor.Administrators:
                    columns = Constant.GetGroupByColumnsForAdministrators();
                    break;
                case GridViewFor.UserManagement:
                    columns = Constant.GetGroupByColumnsForUserManagement();
                    break;
                case GridViewFor.ManageGroups:
                    columns = Constant.GetGroupByColumnsForManageGroups();
                    break;
                case GridViewFor.AccessRequests:
                    columns = Constant.GetGroupByColumnsForAccessRequests();
                    break;
                case GridViewFor.PermissionsLevels:
                    columns = Constant.GetGroupByColumnsForPermissionLevels();
                    break;
                case GridViewFor.UniquePermissions:
                    columns = Constant.GetGroupByColumnsForUniquePermissions();
                    break;
                case GridViewFor.UserMemberships:
                    columns = Constant.GetGroupByColumnsForUserMemberships();
                    break;
            }
            return columns;
        }
    }
}
