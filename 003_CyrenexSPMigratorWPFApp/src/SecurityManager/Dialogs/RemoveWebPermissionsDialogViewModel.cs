/*
 * Backs a dialog that removes the role assignments of a set of security groups from a SharePoint
 * web. The constructor stores the resource, connection and groups, builds a people picker scoped
 * to the resource's site URL, and starts loading permission levels without awaiting them. Execute
 * creates a report, asks ISecurityManager to remove each group's PermissionInfo, posts a success
 * or error notification, and then updates the report and calls Proceed. Busy, loading,
 * cancellation and notification state come from SecurityManagerDialogBase.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Notifications;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
using Cyrenex.SPMigrator.WPF.App.SecurityManager.SMNotifications;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs
{
    public class RemoveWebPermissionsDialogViewModel : SecurityManagerDialogBase
    {
        #region Private Fields
        /// <summary>
        /// Connection passed to the constructor and reused for both the permission level lookup and
        /// the role assignment removal.
        /// </summary>
        Connection _connection;
        #endregion

        #region Observable Properties
        BindableCollection<SMPermissionLevel> skPermissions;
        /// <summary>
        /// Permission levels of the site, replaced as a whole once GetPermissionLevels finishes,
        /// and null until then.
        /// </summary>
        public BindableCollection<SMPermissionLevel> SKPermissions
        {
            get { return skPermissions; }
            set
            {
                skPermissions = value;
                NotifyOfPropertyChange(() => SKPermissions);
            }
        }

        SMPermissionLevel selectedPermission;
        /// <summary>
        /// Set after loading to the first level flagged IsDefaultPermission, or null if no level is
        /// flagged.
        /// </summary>
        public SMPermissionLevel SelectedPermission
        {
            get { return selectedPermission; }
            set
            {
                selectedPermission = value;
                NotifyOfPropertyChange(() => SelectedPermission);
            }
        }

        PeoplePicker peoplePicker;
        public PeoplePicker PeoplePicker
        {
            get { return peoplePicker; }
            set
            {
                peoplePicker = value;
                NotifyOfPropertyChange(() => PeoplePicker);
            }
        }


        Resource selectedResource;
        public Resource SelectedResource
        {
            get { return selectedResource; }
            set
            {
                selectedResource = value;
                NotifyOfPropertyChange(() => SelectedResource);
            }
        }

        bool isLibrary;
        public bool IsLibrary
        {
            get { return isLibrary; }
            set
            {
                isLibrary = value;
                NotifyOfPropertyChange(() => IsLibrary);
            }
        }

        bool isSelectedWebPermissions;
        public bool IsSelectedWebPermissions
        {
            get { return isSelectedWebPermissions; }
            set
            {
                isSelectedWebPermissions = value;
                NotifyOfPropertyChange(() => IsSelectedWebPermissions);
            }
        }

        #region Inherit Permissions
        bool isFilterChecked;
        public bool IsFilterChecked
        {
            get { return isFilterChecked; }
            set
            {
                isFilterChecked = value;
                NotifyOfPropertyChange(() => IsFilterChecked);
            }
        }
        bool isSubWebPermissionsChecked;
        public bool IsSubWebPermissionsChecked
        {
            get { return isSubWebPermissionsChecked; }
            set
            {
                isSubWebPermissionsChecked = value;
                NotifyOfPropertyChange(() => IsSubWebPermissionsChecked);
            }
        }
        bool isListPermissionsChecked;
        public bool IsListPermissionsChecked
        {
            get { return isListPermissionsChecked; }
            set
            {
                isListPermissionsChecked = value;

                // Clearing list permissions also clears item permissions, so item permissions stay
                // checked only while list permissions are checked; setting this to true leaves
                // item permissions as they are.
                if (!value)
                    IsItemPermissionsChecked = value;

                NotifyOfPropertyChange(() => IsListPermissionsChecked);
            }
        }
        bool isItemPermissionsChecked;
        public bool IsItemPermissionsChecked
        {
            get { return isItemPermissionsChecked; }
            set
            {
                isItemPermissionsChecked = value;
                NotifyOfPropertyChange(() => IsItemPermissionsChecked);
            }
        }
        #endregion

        /// <summary>
        /// Groups whose PermissionInfo values Execute removes; the list may be null, which
        /// HasGroupsSelected reflects.
        /// </summary>
        List<SecurityGroup> _securityGroups { get; set; }
        #endregion Observable Properties

        #region Public Properties
        bool hasGroupsSelected;

        public bool HasGroupsSelected
        {
            get { return hasGroupsSelected; }
            set
            {
                hasGroupsSelected = value;
                NotifyOfPropertyChange(() => HasGroupsSelected);
            }
        }

        #endregion

        #region Constructor
        public RemoveWebPermissionsDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Resource resource, Connection connection, List<SecurityGroup> securityGroups)
           : base(eventAggregator, migrationBaseFactory)
        {

            SelectedResource = resource;
            _securityGroups = securityGroups;
            // True only for a non-null, non-empty list: two groups give true, while null or an
            // empty list gives false.
            HasGroupsSelected = securityGroups != null && securityGroups.Count > 0;

            // On by default, so Execute acts unless the view clears this flag.
            IsSelectedWebPermissions = true;
            _connection = connection;
            // True only when the resource's node type is List; a null resource yields null from
            // the conditional access, which compares as false.
            IsLibrary = resource?.NodeType == SharePointSiteObject.List;
            // The picker searches only the resource's site and accepts users, SharePoint groups
            // and security groups, combined as PrincipalType flags.
            PeoplePicker = new PeoplePicker(migrationBaseFactory, connection, new List<string> { SelectedResource.SiteUrl }, true, PrincipalType.User | PrincipalType.SPGroup | PrincipalType.SecurityGroup, false);
            // Because the method is async void, the constructor returns before the levels arrive;
            // IsBusy marks the load in progress.
            GetPermissionLevels();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Handles its own exceptions because it is async void. A cancellation notifies and logs,
        /// while any other failure notifies and closes the dialog.
        /// </summary>
        async void GetPermissionLevels()
        {
            try
            {
                MigrationConfig.Logger.LogInfoMessage("GetPermissionLevels: Get PermissionLevels Started");

                IsBusy = true;
                InitializeCancellationToken();
                // The service instance is disposed when the using block ends, which happens only
                // after the awaited call completes.
                using (ISecurityManager securityMgr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    var permissions = await securityMgr.GetPermissionLevels(_connection, SelectedResource.SiteUrl);
                    // Levels are sorted alphabetically by Name before they are exposed to the
                    // view.
                    SKPermissions = new BindableCollection<SMPermissionLevel>(permissions.OrderBy(s => s.Name));
                    SelectedPermission = SKPermissions.FirstOrDefault(p => p.IsDefaultPermission);
                }
            }

            catch (OperationCanceledException ex)
            {
                OperationCancelled();
                NotifyOperationCancelledMsg("Remove Web Permissions");
                ShowNotification();
                MigrationConfig.Logger.LogException(ex);
            }
            catch (Exception ex)
            {
                // Any other failure closes the dialog after showing the error, since there are no
                // permission levels to offer.
                NotifyError(ex);
                ShowNotification();
                Close();
            }
            finally
            {
                // Cleared on every path, so the busy indicator never stays on after a failure.
                IsBusy = false;
                MigrationConfig.Logger.LogInfoMessage("GetPermissionLevels: Get PermissionLevels Completed");
            }
        }
        /// <summary>
        /// Clears the picker's selection, removes the principal, then assigns a new collection
        /// built from the remaining items so that bindings see a new reference. Removing a
        /// principal that is not in the list changes nothing.
        /// </summary>
        public void DeleteSelectedUser(SMPrincipal principal)
        {
            PeoplePicker.SelectedItem = null;
            PeoplePicker.SelectedItems.Remove(principal);
            PeoplePicker.SelectedItems = new BindableCollection<SMPrincipal>(PeoplePicker.SelectedItems);
        }
        public void EditorKeyUp()
        {
            // Any key release while the search text is empty removes the last chosen principal:
            // with A and B selected, B is removed.
            if (PeoplePicker.SelectedItems.Count > 0 && string.IsNullOrEmpty(PeoplePicker.SearchText))
                DeleteSelectedUser(PeoplePicker.SelectedItems.LastOrDefault());
        }
        #endregion

        #region Button Actions
        /// <summary>
        /// Does nothing unless IsSelectedWebPermissions is true. Every exception is caught, and the
        /// finally block runs on every path, including the early return after a failed removal.
        /// </summary>
        public async void Execute()
        {
            if (IsSelectedWebPermissions)
            {
                try
                {
                    MigrationConfig.Logger.LogInfoMessage("Execute: Execute Started");
                    IsLoading = true;
                    InitializeCancellationToken();
                    using (ISecurityManager securityMngr = MigrationBaseFactory.GetInstance<ISecurityManager>())
                    {
                        // The report is created before the removal, so UpdateReport in the finally
                        // block has a report to update and notifications can link to
                        // MigrationConfig.SecurityMangerReport.
                        await CreateReport(SecurityActionType.RemovePermissions, SecuritySessionType.Single);

                        // Projects each selected group to its PermissionInfo. A null
                        // _securityGroups makes Select throw, and that exception lands in the
                        // general catch below.
                        bool isSuccess = await securityMngr.RemoveRoleAssignments(_connection, SelectedResource.SiteUrl, _securityGroups.Select(s => s.PermissionInfo).ToList(), true);

                        if (!isSuccess)
                        {
                            NotifyError(null, SMNotificationMessages.ErrorRemovePermissions, "Remove Web Permissions");
                            // Returning here still runs the finally block, so the report update,
                            // the notification and Proceed happen on failure as well.
                            return;
                        }

                        NotifySuccess($"Selected permissions removed susscessfully.", "Remove Web Permissions", new OpenSMReportsMessage { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                    }
                }
                catch (OperationCanceledException ex)
                {
                    OperationCancelled();
                    NotifyOperationCancelledMsg("Remove Web Permissions");
                    MigrationConfig.Logger.LogException(ex);
                }
                catch (Exception ex)
                {
                    // The user sees a generic message with a link to the report, while the
                    // exception itself is only written to the log.
                    NotifyError(null, $"Unable to remove permissions.", "Remove Web Permissions", new OpenSMReportsMessage { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                    MigrationConfig.Logger.LogException(ex);
                }
                finally
                {
                    // The report is updated first, then OperationCompleted runs, ShowNotification
                    // displays whichever message was queued above, and Proceed is called last.
                    await UpdateReport();
                    OperationCompleted();
                    ShowNotification();
                    Proceed();
                    MigrationConfig.Logger.LogInfoMessage("Execute: Execute Completed");
                }
            }

        }
        #endregion
    }
}
