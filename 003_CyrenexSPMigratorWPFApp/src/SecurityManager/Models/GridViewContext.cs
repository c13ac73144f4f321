using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Models
{
    /// <summary>
    /// Represents the current context of a grid view in the security manager.
    /// Manages view selection, filtering, grouping, column visibility, and cloning logic.
    /// </summary>
    public class GridViewContext : PropertyChangedBase
    {
        private string selectedViewName;

        /// <summary>
        /// Gets or sets the name of the currently selected view.
        /// </summary>
        public string SelectedViewName
        {
            get { return selectedViewName; }
            set
            {
                // Raises the change notice on every assignment, even when the name is unchanged.
                selectedViewName = value;
                NotifyOfPropertyChange(() => SelectedViewName);
            }
        }

        private bool isViewMenuItemChecked;

        /// <summary>
        /// Gets or sets a value indicating whether the view menu item is checked.
        /// </summary>
        public bool IsViewMenuItemChecked
        {
            get { return isViewMenuItemChecked; }
            set
            {
                isViewMenuItemChecked = value;
                NotifyOfPropertyChange(() => IsViewMenuItemChecked);
            }
        }

        private BindableCollection<string> viewNames;

        /// <summary>
        /// Gets or sets the collection of view names available in the context.
        /// </summary>
        public BindableCollection<string> ViewNames
        {
            get { return viewNames; }
            set
            {
                viewNames = value;
                NotifyOfPropertyChange(() => ViewNames);
            }
        }

        /// <summary>
        /// The metadata container for all configured data grid views.
        /// </summary>
        public SMDataGridViewInfo smDataGridViewInfo;

        private BindableCollection<string> hideColumns;

        /// <summary>
        /// Gets or sets the collection of column names to be hidden in the grid.
        /// </summary>
        public BindableCollection<string> HideColumns
        {
            get { return hideColumns; }
            set
            {
                hideColumns = value;
                NotifyOfPropertyChange(() => HideColumns);
            }
        }

        private DataGridView currentView;

        /// <summary>
        /// Gets or sets the <see cref="DataGridView"/> that is currently active.
        /// </summary>
        public DataGridView CurrentView
        {
            get { return currentView; }
            set
            {
                // Stores the view first, then syncs SelectedViewName with isUpdatingView raised,
                // so handlers that check the flag can tell this sync from a user pick. A null view
                // leaves the name as it was. The flag has its prior value when the setter returns.
                currentView = value;
                if (value != null)
                {
                    var wasUpdatingView = isUpdatingView;
                    isUpdatingView = true;
                    SelectedViewName = value.ViewName;
                    isUpdatingView = wasUpdatingView;
                }
                NotifyOfPropertyChange(() => CurrentView);
            }
        }

        /// <summary>
        /// The core migration configuration package providing connection and site metadata.
        /// </summary>
        public MigrationConfigPackage _migrationConfig { get; set; }

        /// <summary>
        /// Flag indicating whether the view is currently being populated programmatically.
        /// </summary>
        public bool isUpdatingView;

        /// <summary>
        /// The categorical target for this grid instance.
        /// </summary>
        private GridViewFor _gridViewFor;

        /// <summary>
        /// The file path used for persisting user-defined views and settings.
        /// </summary>
        private string _fileName;

        /// <summary>
        /// Initializes a new instance of <see cref="GridViewContext"/>.
        /// </summary>
        /// <param name="migrationConfigPackage">The migration configuration providing context state.</param>
        /// <param name="fileName">The serialization path for parent grid views.</param>
        /// <param name="gridViewFor">The categorical grid module type.</param>
        public GridViewContext(MigrationConfigPackage migrationConfigPackage, string fileName, GridViewFor gridViewFor)
        {
            _migrationConfig = migrationConfigPackage;
            _gridViewFor = gridViewFor;
            _fileName = fileName;
        }

        /// <summary>
        /// Reloads views from disk and applies the selected or default configuration.
        /// </summary>
        /// <param name="isUpdateOrCreate">Flag indicating if this refresh is due to a configuration modification.</param>
        /// <param name="isDeleted">Flag indicating if views were deleted during the update.</param>
        public void FetchViews(bool isUpdateOrCreate = false, bool isDeleted = false)
        {
            try
            {
                // Raised before the reload starts changing properties; the finally block clears it
                // even when loading fails.
                isUpdatingView = true;
                smDataGridViewInfo = SecurityManagerViewStore.GetSavedDaatGridViews<SMDataGridViewInfo>(_fileName, _gridViewFor.ToString());

                // A null-safe test: missing stored info, a null view list or an empty list all
                // take the else branch.
                if (smDataGridViewInfo?.DataGridViews?.Count > 0)
                {
                    // Soft-deleted views stay in the store but are left out of the names. Example:
                    // stored views A (soft-deleted) and B give [All, B].
                    ViewNames =
                        new BindableCollection<string>(smDataGridViewInfo.DataGridViews.Where(view => !view.IsSoftDeleted)
                                .Select(s => s.ViewName));
                    // All is always first, whether or not any saved views exist.
                    ViewNames.Insert(0, "All");
                }
                else
                {
                    ViewNames = new BindableCollection<string>() { "All" };
                }

                // A plain update or create keeps the current selection and hidden columns, so only
                // the name list is rebuilt.
                if (!isUpdateOrCreate || isDeleted) // On initial load or after a deletion, reset selected columns & filters
                {
                    // With no stored info or an empty default id, fall back to All with this
                    // module's default hidden columns.
                    if (smDataGridViewInfo == null || smDataGridViewInfo.DefaultViewId == Guid.Empty)
                    {
                        SelectedViewName = "All";
                        HideColumns = new BindableCollection<string>(GetDefaultHideColumns());
                    }
                    else
                    {
                        // The lookup runs over all stored views, including soft-deleted ones,
                        // although ViewNames never lists soft-deleted names.
                        CurrentView =
                            smDataGridViewInfo.DataGridViews.FirstOrDefault(s =>
                                s.ViewId == smDataGridViewInfo.DefaultViewId);

                        SelectedViewName = CurrentView.ViewName;

                        // A new collection, so later edits to HideColumns do not change the stored
                        // view's list.
                        HideColumns = new BindableCollection<string>(CurrentView.HideColumnNames);
                    }
                }
            }
            catch (Exception ex)
            {
                _migrationConfig?.Logger?.LogException(ex);
                if (HideColumns == null)
                {
                    HideColumns = new BindableCollection<string>(GetDefaultHideColumns());
                }
            }
            finally
            {
                isUpdatingView = false;
            }
        }

        /// <summary>
        /// Gets the appropriate default list of columns to hide based on the current module.
        /// </summary>
        /// <returns>A list of column names.</returns>
        private List<string> GetDefaultHideColumns()
        {
            // Modules that share a report layout also share a default list:
            // ExternalUserPermissions uses the check-permissions list and DeadAccounts uses the
            // external-users list. Any value not listed gets the sharing-links list.
            switch (_gridViewFor)
            {
                case GridViewFor.ShareLinks:
                    return Constant.GetDefaultHideColumnsForSharingLinks();
                case GridViewFor.CheckPermssions:
                case GridViewFor.ExternalUserPermissions:
                    return Constant.GetDefaultHideColumnsForCheckPermissions();
                case GridViewFor.AuditReports:
                    return Constant.GetDefaultHideColumnsForAuditReports();
                case GridViewFor.ExternalUsers:
                case GridViewFor.DeadAccounts:
                    return Constant.GetDefaultHideColumnsForExternalUsers();
                case GridViewFor.Administrators:
                    return Constant.GetDefaultHideColumnsForAdministrators();
                case GridViewFor.UserManagement:
                    return Constant.GetDefaultHideColumnsForUserManagement();
                case GridViewFor.ManageGroups:
                    return Constant.GetDefaultHideColumnsForManageGroups();
                case GridViewFor.AccessRequests:
                    return Constant.GetDefaultHideColumnsForAccessRequests();
                case GridViewFor.UniquePermissions:
                    return Constant.GetDefaultHideColumnsForUniquePermissions();
                case GridViewFor.PermissionsLevels:
                    return Constant.GetDefaultHideColumnsForPermissionLevels();
                case GridViewFor.UserMemberships:
                    return Constant.GetDefaultHideColumnsForUserMemberships();
                default:
                    return Constant.GetDefaultHideColumnsForSharingLinks();
            }
        }

        /// <summary>
        /// Creates a copy of the current data grid view for modification and saving.
        /// </summary>
        /// <returns>A new instance of <see cref="DataGridView"/>.</returns>
        public DataGridView GetCloneDataGridView()
        {
            // Requires CurrentView to be set. The collections are new, but the GroupBy items
            // inside them are the same instances as in CurrentView, and SelectedGroupByCol is
            // shared as well. VersionNo and the built-in and soft-delete flags are not copied, so
            // the copy has them at their defaults.
            return new DataGridView
            {
                Filters = new BindableCollection<Filter>(GetClonedFilters()),
                SelectedGroupByColumns = new BindableCollection<GroupBy>(CurrentView.SelectedGroupByColumns),
                SelectedColumnNames = new BindableCollection<string>(CurrentView.SelectedColumnNames),
                HideColumnNames = new BindableCollection<string>(CurrentView.HideColumnNames),
                GroupByColumns = new BindableCollection<GroupBy>(CurrentView.GroupByColumns),
                ViewId = CurrentView.ViewId,
                ViewName = CurrentView.ViewName,
                SelectedGroupByCol = CurrentView.SelectedGroupByCol,
            };
        }

        /// <summary>
        /// Produces copies of every filter object defined in the current view.
        /// </summary>
        /// <returns>An enumerable of cloned filter instances.</returns>
        private IEnumerable<Filter> GetClonedFilters()
        {
            // Each FilterValue and each SMField is copied. SelectedField keeps the original
            // instance, so it is not one of the copied SMFields. Filters and each filter's
            // SMFields must be non-null.
            var clonedFilters = new List<Filter>();
            foreach (var filter in CurrentView.Filters)
            {
                clonedFilters.Add(new Filter
                {
                    FilterValue = filter.FilterValue.CloneObject(),
                    SMFields = new BindableCollection<SMField>(filter.SMFields.Select(s => s.CloneObject())),
                    SelectedField = filter.SelectedField
                });
            }

            return clonedFilters;
        }

        /// <summary>
        /// Checks if a specific column is available in the current context.
        /// </summary>
        /// <param name="colName">The column display name.</param>
        /// <returns>True if the column name is not empty and the column is not hidden.</returns>
        public bool IsColumAvailable(string colName)
        {
            // A null or empty name counts as unavailable and is not looked up.
            if (string.IsNullOrEmpty(colName))
                return false;

            // Requires HideColumns to be set, as FetchViews does. A column is available unless a
            // hidden entry matches it.
            return !HideColumns.Any(col => col.EqualInvariant(colName));
        }
    }
}
