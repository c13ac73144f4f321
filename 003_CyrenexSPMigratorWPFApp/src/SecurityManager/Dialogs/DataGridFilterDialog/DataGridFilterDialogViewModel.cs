/*
 * Backs a dialog that creates or edits a saved grid view for the grid kind held in _gridViewFor. A
 * view holds visible and hidden column names, a list of filters and the group-by columns chosen.
 * The constructor stores its inputs and calls PrepareDataGridFilterDialogViewModel. In update mode
 * that loads the existing view by id and rebuilds each filter's choices through
 * PrepareFilterValue; in create mode it builds a new DataGridView from per-kind defaults. The
 * public handlers edit CurrentView in place, and CreateOrUpdateView validates it, drops filters
 * that carry no value, saves it through SecurityManagerViewStore and closes with Proceed.
 * GetFilterColumns, GetGroupByColumns and GetMultiSelectFieldValues map the grid kind to lists
 * from Constant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels.Helper;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Extensions;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.Models;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.DataGridFilterDialog
{
    public class DataGridFilterDialogViewModel : SecurityManagerDialogBase
    {
        #region Private Variables

        /// <summary>
        /// Names offered in the view picker: the context's ViewNames without its first entry.
        /// </summary>
        private BindableCollection<string> viewNames;
        private string selectedViewName;
        /// <summary>
        /// The view info worked on here, taken from CloneSMDataGridViewInfo. View lookups by name
        /// or id and the duplicate-name check read it. It stays null when the context has no view
        /// info.
        /// </summary>
        private SMDataGridViewInfo _smDataGridViewInfo;
        /// <summary>
        /// Column names last passed to OnItemSelected; MoveFields moves exactly these.
        /// </summary>
        private List<string> _selectedItems;
        /// <summary>
        /// Direction for MoveFields: true moves the selected names from the visible list to the
        /// hidden list, false moves them back.
        /// </summary>
        private bool canMoveToHideFields;
        private DataGridView currentView;
        /// <summary>
        /// Grid kind. It picks the filter columns, group-by columns, multi-select values and
        /// default columns, and is passed to every store call as the grid key.
        /// </summary>
        private GridViewFor _gridViewFor;
        private bool canUpdate;
        private string buttonText;
        private bool isDefaultView;
        private string currentViewName;
        private string errorMsg;
        private bool hasErrors;
        /// <summary>
        /// Connection and site URLs are only handed on to each PeoplePicker built for a people
        /// filter.
        /// </summary>
        private Connection _connection;
        private List<string> _siteUrls;
        /// <summary>
        /// True only while PrepareFilterValue restores a saved field and operator.
        /// FilterColumnSelectionChanged and FilterOperatorChanged return at once while it is set,
        /// so the restored values are not reset to defaults.
        /// </summary>
        private bool _isFilterChangedByManually;
        private bool canShowSelectedColsErrorMsg;
        private bool canShowDeleteButton;

        #endregion Private Variables

        /// <summary>
        /// Set by DeleteView just before Proceed, so the caller can tell a deletion from a save.
        /// </summary>
        public bool isDeleted;

        #region Get/Set

        public BindableCollection<string> ViewNames
        {
            get { return viewNames; }
            set { viewNames = value; this.NotifyOfPropertyChange(() => ViewNames); }
        }

        /// <summary>
        /// Choosing a view also copies its name into CurrentViewName, so the name box follows the
        /// picker; later edits to the name box do not change the selection.
        /// </summary>
        public string SelectedViewName
        {
            get { return selectedViewName; }
            set { selectedViewName = value; CurrentViewName = value; this.NotifyOfPropertyChange(() => SelectedViewName); }
        }

        public bool CanMoveToHideFields
        {
            get { return canMoveToHideFields; }
            set { canMoveToHideFields = value; this.NotifyOfPropertyChange(() => CanMoveToHideFields); }
        }

        public DataGridView CurrentView
        {
            get { return currentView; }
            set { currentView = value; this.NotifyOfPropertyChange(() => CurrentView); }
        }

        public bool CanUpdate
        {
            get { return canUpdate; }
            set { canUpdate = value; this.NotifyOfPropertyChange(() => CanUpdate); }
        }

        public string ButtonText
        {
            get { return buttonText; }
            set { buttonText = value; this.NotifyOfPropertyChange(() => ButtonText); }
        }

        /// <summary>
        /// Decides, on save or reset, whether this view's id is stored as the default id or
        /// Guid.Empty is passed instead.
        /// </summary>
        public bool IsDefaultView
        {
            get { return isDefaultView; }
            set { isDefaultView = value; this.NotifyOfPropertyChange(() => IsDefaultView); }
        }

        /// <summary>
        /// Name the user edits. IsValid checks it, and CreateOrUpdateView writes it into
        /// CurrentView.ViewName.
        /// </summary>
        public string CurrentViewName
        {
            get { return currentViewName; }
            set { currentViewName = value; this.NotifyOfPropertyChange(() => CurrentViewName); }
        }

        public string ErrorMsg
        {
            get { return errorMsg; }
            set { errorMsg = value; this.NotifyOfPropertyChange(() => ErrorMsg); }
        }

        public bool HasErrors
        {
            get { return hasErrors; }
            set { hasErrors = value; this.NotifyOfPropertyChange(() => HasErrors); }
        }

        /// <summary>
        /// True when the visible column list would be empty; set by MoveFields and IsValid.
        /// </summary>
        public bool CanShowSelectedColsErrorMsg
        {
            get { return canShowSelectedColsErrorMsg; }
            set { canShowSelectedColsErrorMsg = value; this.NotifyOfPropertyChange(() => CanShowSelectedColsErrorMsg); }
        }

        /// <summary>
        /// Computed once in the constructor: true only for views that are neither built-in nor
        /// cloned from a built-in view, and only in update mode.
        /// </summary>
        public bool CanShowDeleteButton
        {
            get { return canShowDeleteButton; }
            set { canShowDeleteButton = value; this.NotifyOfPropertyChange(() => CanShowSelectedColsErrorMsg); }
        }

        #endregion Get/Set

        #region Constructor

        /// <summary>
        /// Fields are set before the prepare call because it reads _gridViewFor for every column
        /// list and _connection/_siteUrls for people pickers. canUpdate selects update mode (edit
        /// the context's current view) or create mode (new view).
        /// </summary>
        public DataGridFilterDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Connection connection, List<string> siteUrls,
            GridViewFor gridViewFor, bool canUpdate, GridViewContext GridViewContext)
            : base(eventAggregator, migrationBaseFactory)
        {
            _gridViewFor = gridViewFor;
            CanUpdate = canUpdate;
            _connection = connection;
            _siteUrls = siteUrls;
            // Exceptions inside this call are swallowed, so CurrentView can still be null
            // afterwards; the next line checks for that.
            PrepareDataGridFilterDialogViewModel(canUpdate, GridViewContext);
            if (CurrentView != null)
                CanShowDeleteButton = !CurrentView.IsBuiltInViewCloned && !CurrentView.IsBuiltInView && CanUpdate;
        }

        #endregion Constructor

        #region Private Methods

        private void PrepareDataGridFilterDialogViewModel(bool canUpdate, GridViewContext GridViewContext)
        {
            try
            {
                IsBusy = true;
                if (GridViewContext.smDataGridViewInfo != null)
                {
                    // The dialog edits the result of CloneSMDataGridViewInfo, not the context's
                    // object.
                    _smDataGridViewInfo = GridViewContext.smDataGridViewInfo.CloneSMDataGridViewInfo();
                    // Skip(1) drops the first name; for example ["A","B","C"] offers ["B","C"].
                    ViewNames = new BindableCollection<string>(GridViewContext.ViewNames.Skip(1));
                    // The view counts as the default only when DefaultViewId is set, is not
                    // Guid.Empty, and equals the context's current view id.
                    IsDefaultView = GridViewContext.smDataGridViewInfo?.DefaultViewId != null && GridViewContext.smDataGridViewInfo?.DefaultViewId != Guid.Empty
                        && GridViewContext.CurrentView.ViewId == GridViewContext.smDataGridViewInfo.DefaultViewId;
                }

                if (canUpdate)
                {
                    ButtonText = "UPDATE";
                    // SetCurrentView must run first, because PrepareFilterValue iterates
                    // CurrentView.Filters.
                    SetCurrentView(GridViewContext.CurrentView.ViewId);
                    PrepareFilterValue();
                }
                else
                {
                    ButtonText = "CREATE";
                    // Create mode starts from an empty view filled with the grid kind's defaults.
                    FetchDefaultViewData();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Copies the selection into a new list so MoveFields works on a snapshot.
        /// Cast&lt;string&gt; throws if any item is not a string.
        /// </summary>
        public void OnItemSelected(IList selectedItems, bool canMoveToAllFields)
        {
            _selectedItems = new List<string>(selectedItems.Cast<string>());
            CanMoveToHideFields = canMoveToAllFields;
        }

        /// <summary>
        /// Finds the first view that is not soft-deleted and whose name matches by EqualInvariant,
        /// and edits its CloneDataGridView copy. SetCurrentView, by contrast, keeps the stored
        /// instance. Then it recomputes IsDefaultView against DefaultViewId, rebuilds the filters
        /// and reloads the group-by choices.
        /// </summary>
        public void OnViewItemSelectionChanged(string selectedView)
        {
            CurrentView = _smDataGridViewInfo.DataGridViews.Where(s => s.IsSoftDeleted == false && s.ViewName.EqualInvariant(selectedView)).FirstOrDefault()?.CloneDataGridView();
            CurrentViewName = CurrentView.ViewName;
            IsDefaultView = (_smDataGridViewInfo != null && _smDataGridViewInfo?.DefaultViewId != null && _smDataGridViewInfo?.DefaultViewId != Guid.Empty) ? CurrentView.ViewId == _smDataGridViewInfo.DefaultViewId : false;
            PrepareFilterValue();
            CurrentView.GroupByColumns = new BindableCollection<GroupBy>(GetGroupByColumns());
        }

        /// <summary>
        /// Does nothing until OnItemSelected has run at least once.
        /// </summary>
        public void MoveFields()
        {
            if (_selectedItems != null)
            {
                foreach (var item in _selectedItems)
                {
                    var col = CurrentView.GroupByColumns.FirstOrDefault(g => g.DisplayName.EqualInvariant(item));                }

                // Example: visible ["Name","Url"], selection ["Url"] and the flag set. Hidden
                // gains "Url" and visible becomes ["Name"], so the error flag stays false.
                if (CanMoveToHideFields)
                {
                    CurrentView.HideColumnNames.AddRange(_selectedItems);
                    CurrentView.SelectedColumnNames.RemoveRange(_selectedItems);

                    // The error shows once no visible column is left. Moving columns back to
                    // visible always clears it.
                    CanShowSelectedColsErrorMsg = CurrentView.SelectedColumnNames.Count == 0;
                }
                else
                {
                    CurrentView.SelectedColumnNames.AddRange(_selectedItems);
                    CurrentView.HideColumnNames.RemoveRange(_selectedItems);
                    CanShowSelectedColsErrorMsg = false;
                }
            }
        }

        /// <summary>
        /// Looks up a view that is not soft-deleted by id and uses that stored instance directly.
        /// FirstOrDefault yields null when nothing matches, and the next line then dereferences it.
        /// </summary>
        public void SetCurrentView(Guid viewId)
        {
            CurrentView = _smDataGridViewInfo.DataGridViews.Where(s => s.IsSoftDeleted == false && s.ViewId == viewId).FirstOrDefault();
            SelectedViewName = CurrentView.ViewName;
            CurrentViewName = CurrentView.ViewName;
            // Replaces the view's group-by options with the fixed list for the grid kind.
            CurrentView.GroupByColumns = new BindableCollection<GroupBy>(GetGroupByColumns());
        }

        /// <summary>
        /// Grid kind to group-by column list. CheckPermssions and ExternalUserPermissions share one
        /// list, as do ExternalUsers and DeadAccounts. Any kind not listed falls back to the audit
        /// report list.
        /// </summary>
        private List<GroupBy> GetGroupByColumns()
        {
            switch (_gridViewFor)
            {
                case GridViewFor.ShareLinks:
                    return Constant.GetGroupByColumnsForSharingLinks();

                case GridViewFor.CheckPermssions:

                case GridViewFor.ExternalUserPermissions:
                    return Constant.GetGroupByColumnsForCheckPermissions();

                case GridViewFor.AuditReports:
                    return Constant.GetGroupByColumnsForAuditReports();

                case GridViewFor.ExternalUsers:

                case GridViewFor.DeadAccounts:

                    return Constant.GetGroupByColumnsForExternalUsers();

                case GridViewFor.Administrators:
                    return Constant.GetGroupByColumnsForAdministrators();

                case GridViewFor.UserManagement:
                    return Constant.GetGroupByColumnsForUserManagement();

                case GridViewFor.ManageGroups:
                    return Constant.GetGroupByColumnsForManageGroups();

                case GridViewFor.AccessRequests:
                    return Constant.GetGroupByColumnsForAccessRequests();

                case GridViewFor.UniquePermissions:
                    return Constant.GetGroupByColumnsForUniquePermissions();

                case GridViewFor.PermissionsLevels:
                    return Constant.GetGroupByColumnsForPermissionLevels();

                case GridViewFor.UserMemberships:
                    return Constant.GetGroupByColumnsForUserMemberships();

                default:
                    return Constant.GetGroupByColumnsForAuditReports();
            }
        }

        /// <summary>
        /// Rebuilds each filter's lookup lists for the current grid kind and re-points its saved
        /// choices at the new list objects.
        /// </summary>
        public void PrepareFilterValue()
        {
            foreach (var filter in CurrentView.Filters)
            {
                // Each filter gets a new field list, so a saved SelectedField is no longer one of
                // its items and must be looked up again.
                filter.SMFields = new BindableCollection<SMField>(GetFilterColumns());
                if (filter.SelectedField != null)
                {
                    _isFilterChangedByManually = true;
                    // Re-picks by ColumnName from the new list. If no column name matches,
                    // SelectedField becomes null.
                    filter.SelectedField = filter.SMFields.FirstOrDefault(s => s.ColumnName.EqualInvariant(filter.SelectedField.ColumnName));
                    // The operator list follows the saved ControlType. The saved operator is
                    // re-picked by equality and becomes the default value when it is not in that
                    // list.
                    filter.FilterValue.FilterOperators = new BindableCollection<FilterOperator>(OperatorHelper.GetFilterOperators(filter.FilterValue.ControlType));
                    filter.FilterValue.FilterOperator = filter.FilterValue.FilterOperators.FirstOrDefault(s => s == filter.FilterValue.FilterOperator);
                    _isFilterChangedByManually = false;

                    if (filter.FilterValue.ControlType == ControlType.PeoplePicker)
                    {
                        // A new picker starts with the principals saved in SelectedPickerItems. It
                        // allows security groups, site groups and users.
                        filter.FilterValue.MultiPeoplePicker = new PeoplePicker(this.MigrationBaseFactory, this._connection, this._siteUrls, true,
                            PrincipalType.SecurityGroup | PrincipalType.SharePointGroup | PrincipalType.User, false)
                        {
                            SelectedItems = new BindableCollection<SMPrincipal>(filter.FilterValue.SelectedPickerItems)
                        };
                    }
                    else if (filter.FilterValue.ControlType == ControlType.TimeSpan)
                    {
                    }
                    else if (filter.FilterValue.ControlType == ControlType.MultiSelect)
                    {
                        // Multi-select options are reloaded from the saved field's column name.
                        filter.FilterValue.FieldValues = new System.Collections.ObjectModel.ObservableCollection<MultiSelectComboBoxItem>(GetMultiSelectFieldValues(filter.SelectedField.ColumnName));
                    }
                }
                else
                    filter.FilterValue.GenerateFilterOperators();
            }
        }

        /// <summary>
        /// Used only in create mode: a new view that is not the default, with default columns, one
        /// blank filter and group-by options.
        /// </summary>
        public void FetchDefaultViewData()
        {
            CurrentView = new DataGridView();
            IsDefaultView = false;
            FillDefaultData();
        }

        /// <summary>
        /// Inserts a new blank filter directly after the given one, or appends it when the filter
        /// is not in the list. Example: [f0,f1] with f0 gives [f0,new,f1]. Failures are logged, not
        /// rethrown.
        /// </summary>
        public void AddFilter(Filter filter)
        {
            try
            {
                var index = CurrentView.Filters.IndexOf(filter);
                if (index >= 0)
                    CurrentView.Filters.Insert(index + 1, GenerateFilter());
                else
                    CurrentView.Filters.Add(GenerateFilter());
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// A new filter has the grid kind's field list, no selected field and the default operator
        /// list from GenerateFilterOperators.
        /// </summary>
        private Filter GenerateFilter()
        {
            var filter = new Filter()
            {
                SMFields = new BindableCollection<SMField>(GetFilterColumns()),
                FilterValue = new FilterValue(),
            };
            filter.FilterValue.GenerateFilterOperators();
            return filter;
        }

        /// <summary>
        /// Grid kind to filter column list, with the same groupings and the same audit report
        /// fallback as GetGroupByColumns.
        /// </summary>
        private List<SMField> GetFilterColumns()
        {
            switch (_gridViewFor)
            {
                case GridViewFor.ShareLinks:
                    return Constant.GetFilterColumnsForSharingLinks();

                case GridViewFor.CheckPermssions:

                case GridViewFor.ExternalUserPermissions:
                    return Constant.GetFilterColumnsForCheckPermissions();

                case GridViewFor.AuditReports:
                    return Constant.GetFilterColumnsForAuditReports();

                case GridViewFor.ExternalUsers:

                case GridViewFor.DeadAccounts:

                    return Constant.GetFilterColumnsForExternalUsers();

                case GridViewFor.Administrators:
                    return Constant.GetFilterColumnsForAdministrators();

                case GridViewFor.UserManagement:
                    return Constant.GetFilterColumnsForUserManagement();

                case GridViewFor.ManageGroups:
                    return Constant.GetFilterColumnsForManageGroups();

                case GridViewFor.AccessRequests:
                    return Constant.GetFilterColumnsForAccessRequests();

                case GridViewFor.UniquePermissions:
                    return Constant.GetFilterColumnsForUniquePermissions();

                case GridViewFor.PermissionsLevels:
                    return Constant.GetFilterColumnsForPermissionLevels();

                case GridViewFor.UserMemberships:
                    return Constant.GetFilterColumnsForUserMemberships();

                default:
                    return Constant.GetFilterColumnsForAuditReports();
            }
        }

        /// <summary>
        /// Keeps at least one filter row: removing the last filter leaves a single blank one.
        /// CreateOrUpdateView relies on this when it prunes filters.
        /// </summary>
        public void DeleteFilter(Filter filter)
        {
            CurrentView.Filters.Remove(filter);
            if (CurrentView.Filters.Count == 0)
                CurrentView.Filters.Add(GenerateFilter());
        }
        /// <summary>
        /// Skipped for null and while PrepareFilterValue is restoring saved values.
        /// </summary>
        public void FilterOperatorChanged(Filter filter)
        {
            if (filter != null && !_isFilterChangedByManually)
            {
                try
                {
                    IsBusy = true;
                    this.MigrationConfig.Logger.LogInfoMessage("Filter Operator Changed: Changing the Selected Filter Operated started");
                    // True exactly when the operator is Is_Null or Is_Not_Null, false for every
                    // other operator.
                    filter.FilterValue.IsFilterValueControlVisible =
                        filter.FilterValue.FilterOperator == FilterOperator.Is_Null || filter.FilterValue.FilterOperator == FilterOperator.Is_Not_Null;
                }
                catch (Exception ex)
                {
                    this.MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    IsBusy = false;
                    this.MigrationConfig.Logger.LogInfoMessage("Filter Operator Changed: Changing the Selected Filter operator completed");
                }
            }
        }
        /// <summary>
        /// Per grid kind, sets the hidden and visible column lists, appends one blank filter and
        /// sets the group-by options. The default branch leaves the view as it is and adds no
        /// filter. Callers clear or create the view first, otherwise the blank filter would be
        /// appended to existing ones.
        /// </summary>
        private void FillDefaultData()
        {
            switch (_gridViewFor)
            {
                case GridViewFor.ShareLinks:
                    CurrentView.HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForSharingLinks());
                    CurrentView.SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForSharingLinks());
                    CurrentView.Filters.Add(GenerateFilter());
                    CurrentView.GroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForSharingLinks());
                    break;

                case GridViewFor.CheckPermssions:

                case GridViewFor.ExternalUserPermissions:
                    CurrentView.HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForCheckPermissions());
                    CurrentView.SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForCheckPermissions());
                    CurrentView.Filters.Add(GenerateFilter());
                    CurrentView.GroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForCheckPermissions());
                    break;

                case GridViewFor.AuditReports:
                    CurrentView.HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForAuditReports());
                    CurrentView.SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForAuditReports());
                    CurrentView.Filters.Add(GenerateFilter());
                    CurrentView.GroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForAuditReports());
                    break;

                case GridViewFor.ExternalUsers:

                case GridViewFor.DeadAccounts:

                    CurrentView.HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForExternalUsers());
                    CurrentView.SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForExternalUsers());
                    CurrentView.Filters.Add(GenerateFilter());
                    CurrentView.GroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForExternalUsers());
                    break;

                case GridViewFor.Administrators:
                    CurrentView.HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForAdministrators());
                    CurrentView.SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForAdministrators());
                    CurrentView.Filters.Add(GenerateFilter());
                    CurrentView.GroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForAdministrators());
                    break;

                case GridViewFor.UserManagement:
                    CurrentView.HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForUserManagement());
                    CurrentView.SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForUserManagement());
                    CurrentView.Filters.Add(GenerateFilter());
                    CurrentView.GroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForUserManagement());
                    break;

                case GridViewFor.ManageGroups:
                    CurrentView.HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForManageGroups());
                    CurrentView.SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForManageGroups());
                    CurrentView.Filters.Add(GenerateFilter());
                    CurrentView.GroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForManageGroups());
                    break;

                case GridViewFor.AccessRequests:
                    CurrentView.HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForAccessRequests());
                    CurrentView.SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForAccessRequests());
                    CurrentView.Filters.Add(GenerateFilter());
                    CurrentView.GroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForAccessRequests());
                    break;

                case GridViewFor.UniquePermissions:
                    CurrentView.HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForUniquePermissions());
                    CurrentView.SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForUniquePermissions());
                    CurrentView.Filters.Add(GenerateFilter());
                    CurrentView.GroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForUniquePermissions());
                    break;

                case GridViewFor.PermissionsLevels:
                    CurrentView.HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForPermissionLevels());
                    CurrentView.SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForPermissionLevels());
                    CurrentView.Filters.Add(GenerateFilter());
                    CurrentView.GroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForPermissionLevels());
                    break;

                case GridViewFor.UserMemberships:
                    CurrentView.HideColumnNames = new BindableCollection<string>(Constant.GetDefaultHideColumnsForUserMemberships());
                    CurrentView.SelectedColumnNames = new BindableCollection<string>(Constant.GetDefaultColumnsForUserMemberships());
                    CurrentView.Filters.Add(GenerateFilter());
                    CurrentView.GroupByColumns = new BindableCollection<GroupBy>(Constant.GetGroupByColumnsForUserMemberships());
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Preset time spans collapse the operator list. Custom and None keep it open, since those
        /// need an operator and value.
        /// </summary>
        public void TimeSpanFilterChanged(FilterValue filterValue)
        {
            filterValue.CanCollaspeFilterOperators = filterValue.SelectedTimeSpanFilter != GridViewTimeSpanFilter.Custom && filterValue.SelectedTimeSpanFilter != GridViewTimeSpanFilter.None;
        }

        /// <summary>
        /// Resets a filter whenever its column changes: control type, value, operator list,
        /// operator and visibility flag are all set fresh from the selected field. Skipped for null
        /// filters and during PrepareFilterValue's restore. A null SelectedField throws on the
        /// first line, and the catch logs it.
        /// </summary>
        public void FilterColumnSelectionChanged(Filter filter)
        {
            if (filter != null && !_isFilterChangedByManually)
            {
                try
                {
                    filter.FilterValue.ControlType = filter.SelectedField.ControlType;
                    MigrationConfig.Logger.LogInfoMessage("Filter Selection Changed: Changing the Selected Filter value started");
                    IsBusy = true;
                    filter.FilterValue.FilterFieldValue = null;
                    filter.FilterValue.FilterOperators = new BindableCollection<FilterOperator>(OperatorHelper.GetFilterOperators(filter.SelectedField.ControlType));
                    // The first operator for the control type becomes the default, or the default
                    // value when the list is empty.
                    filter.FilterValue.FilterOperator = filter.FilterValue.FilterOperators.FirstOrDefault();
                    filter.FilterValue.CanCollaspeFilterOperators = false;
                    filter.FilterValue.IsFilterValueControlVisible = filter.FilterValue.FilterOperator == FilterOperator.Is_Null || filter.FilterValue.FilterOperator == FilterOperator.Is_Not_Null;
                    switch (filter.SelectedField.ControlType)
                    {
                        case ControlType.Text:
                            break;
                        case ControlType.Number:
                            break;
                        case ControlType.CheckBox:
                            break;
                        case ControlType.DatePicker:
                            break;
                        case ControlType.TimeSpan:
                            break;
                        case ControlType.PeoplePicker:
                            // An existing picker is kept, so people already picked in this filter
                            // survive a column change. Only a missing one is created.
                            if(filter.FilterValue.MultiPeoplePicker == null)
                                filter.FilterValue.MultiPeoplePicker = new PeoplePicker(this.MigrationBaseFactory, this._connection, this._siteUrls, true,
                            PrincipalType.SecurityGroup | PrincipalType.SharePointGroup | PrincipalType.User, true);
                            break;
                        case ControlType.ComboBox:
                            break;
                        case ControlType.MultiSelect:
                            // The options depend on both the grid kind and the column name.
                            filter.FilterValue.FieldValues = new System.Collections.ObjectModel.ObservableCollection<MultiSelectComboBoxItem>(GetMultiSelectFieldValues(filter.SelectedField.ColumnName));
                            break;
                        case ControlType.File:
                            break;
                        case ControlType.Hyperlink:
                            break;

                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    IsBusy = false;
                    MigrationConfig.Logger.LogInfoMessage("Filter Selection Changed: Changing the Selected Filter value completed");
                }
            }
        }

        /// <summary>
        /// Builds the options for a multi-select filter. Enum-based items show GetEnumDescription
        /// and use the enum name as Id. String lists use the same string for both.
        /// </summary>
        private IEnumerable<MultiSelectComboBoxItem> GetMultiSelectFieldValues(string colName)
        {
            switch (_gridViewFor)
            {
                case GridViewFor.AuditReports:
                    // In audit reports only the "Event" column lists event types; every other
                    // multi-select column there lists object types.
                    if (colName.EqualInvariant("Event"))
                        return Constant.GetEnumValues<AuditEventType>().Select(s => new MultiSelectComboBoxItem() { DataItem = s.GetEnumDescription(), Id = s.ToString() });
                    else
                        return Constant.GetSPOBjectTypes().Select(s => new MultiSelectComboBoxItem() { DataItem = s.GetEnumDescription(), Id = s.ToString() });

                case GridViewFor.AccessRequests:

                    // In access requests "Status" lists request statuses; other columns list
                    // permission type strings.
                    if (colName.EqualInvariant("Status"))
                        return Constant.GetEnumValues<SKAccessRequestStatus>().Select(s => new MultiSelectComboBoxItem() { DataItem = s.GetEnumDescription(), Id = s.ToString() });
                    else
                        return Constant.GetPermissionTypes().Select(s => new MultiSelectComboBoxItem() { DataItem = s, Id = s });

                case GridViewFor.PermissionsLevels:
                    return Constant.GetEnumValues<RoleType>().Select(s => new MultiSelectComboBoxItem() { DataItem = s.GetEnumDescription(), Id = s.ToString() });

                case GridViewFor.CheckPermssions:

                case GridViewFor.UniquePermissions:
                    return Constant.GetSPOBjectTypes().Select(s => new MultiSelectComboBoxItem() { DataItem = s.GetEnumDescription(), Id = s.ToString() });

                // Any grid kind not matched above lists link types.
                default:
                    return Constant.GetLinkTypes().Select(s => new MultiSelectComboBoxItem() { DataItem = s, Id = s });
            }
        }

        /// <summary>
        /// Clears the picker's current item and removes the principal. It then gives SelectedItems
        /// a new collection holding the remaining principals.
        /// </summary>
        public void DeleteSelectedUser(SMPrincipal principal, Filter filter)
        {
            filter.FilterValue.MultiPeoplePicker.SelectedItem = null;
            filter.FilterValue.MultiPeoplePicker.SelectedItems.Remove(principal);
            filter.FilterValue.MultiPeoplePicker.SelectedItems = new BindableCollection<SMPrincipal>(filter.FilterValue.MultiPeoplePicker.SelectedItems);
        }

        /// <summary>
        /// When the search box is empty and people are picked, any key-up removes the last one.
        /// Example: picks [A,B] with empty text leaves [A]. The key pressed is not checked.
        /// </summary>
        public void EditorKeyUp(Filter filter)
        {
            if (filter.FilterValue.MultiPeoplePicker.SelectedItems.Count > 0
                && string.IsNullOrEmpty(filter.FilterValue.MultiPeoplePicker.SearchText))
            {
                DeleteSelectedUser(filter.FilterValue.MultiPeoplePicker.SelectedItems.LastOrDefault(), filter);
            }
        }

        /// <summary>
        /// Adds a group-by column unless one with the same DisplayName is already chosen, so
        /// duplicates are ignored. The picker value is reset to null after every non-null pick.
        /// </summary>
        public void GoupBySelectionChanged(GroupBy value)
        {
            if (value != null)
            {
                if (CurrentView.SelectedGroupByColumns.FirstOrDefault(s => s.DisplayName.EqualInvariant(value.DisplayName)) == null)
                    CurrentView.SelectedGroupByColumns.Add(value);
                CurrentView.SelectedGroupByCol = null;
            }
        }

        /// <summary>
        /// Presence is checked by DisplayName, but Remove uses the passed object itself.
        /// </summary>
        public void DeleteColumn(GroupBy value)
        {
            if (CurrentView.SelectedGroupByColumns.FirstOrDefault(s => s.DisplayName.EqualInvariant(value.DisplayName)) != null)
                CurrentView.SelectedGroupByColumns.Remove(value);
            CurrentView.SelectedGroupByCol = null;
        }

        /// <summary>
        /// Saves only when IsValid passes; otherwise IsValid sets the error shown. Failures while
        /// pruning or saving are logged and the dialog stays open.
        /// </summary>
        public void CreateOrUpdateView()
        {
            if (IsValid())
            {
                HasErrors = false;
                try
                {
                    // Iterates a ToList snapshot because DeleteFilter changes CurrentView.Filters
                    // during the loop.
                    foreach (var filter in CurrentView.Filters.ToList())
                    {
                        // Is_Null and Is_Not_Null filters need no value and are always kept.
                        if (filter.FilterValue.FilterOperator != FilterOperator.Is_Null && filter.FilterValue.FilterOperator != FilterOperator.Is_Not_Null)
                        {
                            if (filter.FilterValue.ControlType == ControlType.PeoplePicker)
                            {
                                if (filter.FilterValue.MultiPeoplePicker.SelectedItems.Count > 0)
                                {
                                    // Picked people are copied into SelectedPickerItems, which is
                                    // what PrepareFilterValue restores. A people filter with no
                                    // picks is removed.
                                    filter.FilterValue.SelectedPickerItems = filter.FilterValue.MultiPeoplePicker.SelectedItems.ToList();
                                }
                                else
                                {
                                    DeleteFilter(filter);
                                }
                            }
                            else if (filter.FilterValue.ControlType == ControlType.DatePicker)
                            {
                                // Date filters are always kept, whatever their value.
                                continue;
                            }
                            else if (filter.FilterValue.ControlType == ControlType.MultiSelect)
                            {
                                if (filter.FilterValue.SelectedFieldValues.Count == 0)
                                    DeleteFilter(filter);
                            }
                            else if (filter.FilterValue.ControlType == ControlType.TimeSpan && filter.FilterValue.SelectedTimeSpanFilter != GridViewTimeSpanFilter.Custom)
                                continue;
                            else if (string.IsNullOrEmpty(filter.FilterValue.FilterFieldValue))
                            {
                                // A filter with no value is dropped. If all are dropped,
                                // DeleteFilter leaves one blank filter, which is saved.
                                DeleteFilter(filter);
                            }
                        }
                    }

                    CurrentView.ViewName = CurrentViewName;
                    if (!CanUpdate)
                    {
                        // Create mode gets a new id. Update mode keeps the loaded id, so the store
                        // overwrites that view.
                        CurrentView.ViewId = System.Guid.NewGuid();
                    }

                    // Saving a built-in view turns it into a cloned, non-built-in view with the
                    // same id, and the store is told through UpdateBuiltInView.
                    if (CurrentView.IsBuiltInView)
                    {
                        CurrentView.IsBuiltInViewCloned = true;
                        CurrentView.IsBuiltInView = false;
                        SecurityManagerViewStore.UpdateBuiltInView(CurrentView.ViewId, _gridViewFor);
                    }

                    // The view's own id is passed as the default only when IsDefaultView is set,
                    // otherwise Guid.Empty.
                    SecurityManagerViewStore.SaveDataGridView(CurrentView, _gridViewFor, isDefaultView ? CurrentView.ViewId : Guid.Empty, false);

                    this.Proceed(null, null);
                }
                catch (Exception ex)
                {
                    this.MigrationConfig.Logger.LogException(ex, "");
                }
                finally { }
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so only one error is shown: empty
        /// name, then no visible columns, then a duplicate name. The column check sets only
        /// CanShowSelectedColsErrorMsg, not HasErrors. A null visible list passes.
        /// </summary>
        private bool IsValid()
        {
            if (string.IsNullOrEmpty(CurrentViewName))
            {
                ErrorMsg = "Please enter view name";
                HasErrors = true;
                return false;
            }

            if (CurrentView.SelectedColumnNames != null && CurrentView.SelectedColumnNames.Count == 0)
            {
                CanShowSelectedColsErrorMsg = true;
                return false;
            }

            if (_smDataGridViewInfo != null)
            {
                // A duplicate is another view with a different ViewId whose name matches by
                // EqualInvariant. Example: a stored view "Audit" with id1 blocks saving view id2
                // as "Audit", but saving id1 under "Audit" again passes. Soft-deleted views are
                // counted too.
                if (_smDataGridViewInfo.DataGridViews.Any(d => d.ViewId != CurrentView.ViewId && d.ViewName.EqualInvariant(CurrentViewName)))
                {
                    ErrorMsg = $"View name '{CurrentViewName}' already exist, Please provide another name.";
                    HasErrors = true;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Asks for confirmation first. On Ok it deletes the view from the store, marks isDeleted,
        /// clears CurrentView and closes. Other results leave everything unchanged. Being async
        /// void, it catches and logs its own exceptions.
        /// </summary>
        public async void DeleteView()
        {
            try
            {
                MetroDialogViewModel dialog = new ConfirmDialogViewModel(SKConstant.Confirm, SKConstant.DeleteConfirmMessage, 80);
                var result = await DialogManager.ShowModalPopup(dialog, this);
                if (result == MetroDialogResult.Ok)
                {
                    SecurityManagerViewStore.DeleteDatagridView(CurrentView, _gridViewFor, CurrentView.ViewId);
                    this.isDeleted = true;
                    CurrentView = null;
                    this.Proceed(null, null);
                }
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex, "");
            }
        }

        public async void RestToDefaultView()
        {
            try
            {
                MetroDialogViewModel dialog = new ConfirmDialogViewModel(SKConstant.Confirm, "Are you sure you want to reset to default view settings?", 80);
                var result = await DialogManager.ShowModalPopup(dialog, this);
                if (result == MetroDialogResult.Ok)
                {
                    // Removes the stored version of the view before the built-in version is looked
                    // up.
                    SecurityManagerViewStore.DeleteDatagridView(CurrentView, _gridViewFor, CurrentView.ViewId);
                    // The lambda reads CurrentView.ViewId while FirstOrDefault runs, before the
                    // assignment, so it matches the built-in view with the same id as the view
                    // just deleted.
                    CurrentView = _smDataGridViewInfo.DataGridViews.Where(view => view.IsBuiltInView && view.ViewId == CurrentView.ViewId).FirstOrDefault();
                    CurrentView.IsSoftDeleted = false;
                    // Saves the built-in view again un-soft-deleted, with the default id chosen by
                    // IsDefaultView and the final argument true.
                    SecurityManagerViewStore.SaveDataGridView(CurrentView, _gridViewFor, isDefaultView ? CurrentView.ViewId : Guid.Empty, true);
                    this.Proceed(null, null);
                }
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// After confirmation it clears the filters and chosen group-by columns, then reloads
        /// default columns, one blank filter and the group-by options. The view's name and id stay.
        /// Exceptions here are not caught.
        /// </summary>
        public async void ClearAndSetValuesToDefault()
        {
            MetroDialogViewModel dialog = new ConfirmDialogViewModel(SKConstant.Confirm, SKConstant.ClearAllConfirmMessage, 80);
            var result = await DialogManager.ShowModalPopup(dialog, this);

            if (result == MetroDialogResult.Ok)
            {
                CurrentView.Filters.Clear();
                CurrentView.SelectedGroupByColumns.Clear();

                FillDefaultData();

                IsDefaultView = false;
            }
        }

        #endregion Private Methods
    }
}
