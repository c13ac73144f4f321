/*
 * Backs a dialog that checks which role assignments chosen principals hold on one resource. The
 * constructor stores the connection, parent id and resource, and titles the popup after the
 * resource name. It also subscribes to the event aggregator and builds a people picker limited to
 * users, security groups and SharePoint groups over the given site collection URLs. The user's
 * picks live in PeoplePicker.SelectedItems, which DeleteSelectedUser and EditorKeyUp trim.
 * CheckPermissions sends those picks, the connection and the resource to the security manager
 * service and replaces SKMRoleAssignments with RoleAssignment wrappers sorted by header text,
 * while IsBusy marks the call in progress.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.CheckPermissionsDialog
{
    using Caliburn.Micro;
    using Cyrenex.SPMigrator.Helper.Common;
    using Cyrenex.SPMigrator.Helper.ConfigPackage;
	using Cyrenex.SPMigrator.SKModels;
    using Cyrenex.SPMigrator.SKModels.SecurityManager;
    using Cyrenex.SPMigrator.Services;
    using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
    using Cyrenex.SPMigrator.Services.Factory;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;


    public class CheckPermissionDialogViewModel: SecurityManagerDialogBase
    {
        #region private variables
        private Resource selectedResource;
        private BindableCollection<RoleAssignment> skMRoleAssignments;
        private PeoplePicker peoplePicker;
        #endregion

        #region public properties
        public Connection Connection { get; set; }
        public Resource SelectedResource
        {
            get
            {
                return selectedResource;
            }
            set
            {
                selectedResource = value;
                NotifyOfPropertyChange(() => SelectedResource);
            }
        }
        public BindableCollection<RoleAssignment> SKMRoleAssignments
        {
            get
            {
                return skMRoleAssignments;
            }
            set
            {
                skMRoleAssignments = value;
                NotifyOfPropertyChange(() => SKMRoleAssignments);
            }
        }
        public PeoplePicker PeoplePicker
        {
            get
            {
                return peoplePicker;
            }
            set
            {
                peoplePicker = value;
                NotifyOfPropertyChange(() => PeoplePicker);
            }
        }
        #endregion

        #region constructor
        public CheckPermissionDialogViewModel(IMigrationBaseFactory migrationBaseFactory,
            IEventAggregator eventAggregator,
            Resource group,
            Connection connection,
            Guid parentId,
            List<string> siteColUrls)
            : base(eventAggregator, migrationBaseFactory)
        {
            Connection = connection;
            ParentViewModelId = parentId;
            SelectedResource = group;
            // SelectedResource is read here, so a null group throws during construction.
            PopupTitle = $"Check Permissions for {SelectedResource.Name}";
            EventAggregator.Subscribe(this);
            SKMRoleAssignments = new BindableCollection<RoleAssignment>();
            PeoplePicker = new PeoplePicker(migrationBaseFactory, Connection, siteColUrls, true, PrincipalType.User | PrincipalType.SecurityGroup | PrincipalType.SharePointGroup, false);
            HasItems = true;
            PopupHeight = 700;
            FetchResolutionsAndSetPopupMeasuremnets();
        }
        #endregion

        #region private methods
        /// <summary>
        /// Clears the single selection first, removes the principal, then assigns a fresh copy of
        /// the list so the picker gets a new collection reference; a principal not in the list
        /// leaves the contents unchanged.
        /// </summary>
        public void DeleteSelectedUser(SMPrincipal principal)
        {
            PeoplePicker.SelectedItem = null;
            PeoplePicker.SelectedItems.Remove(principal);
            PeoplePicker.SelectedItems = new BindableCollection<SMPrincipal>(PeoplePicker.SelectedItems);
        }

        public void EditorKeyUp()
        {
            // Any key release while the search box is empty removes the most recently added pick,
            // e.g. with two picks and no search text, one remains.
            if (PeoplePicker.SelectedItems.Count > 0 && string.IsNullOrEmpty(PeoplePicker.SearchText))
            {
                DeleteSelectedUser(PeoplePicker.SelectedItems.LastOrDefault());
            }
        }
        public void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The original wheel event is marked handled and a new MouseWheelEvent with the same
            // device, timestamp and delta is raised on the sender's parent, so scrolling passes to
            // the enclosing element; the Handled check skips events already consumed.
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent,
                    Source = sender
                };
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }

        public async void CheckPermissions()
        {
            try
            {
                // With no picks nothing is sent, but the finally block still clears IsBusy and
                // logs completion.
                if (PeoplePicker.SelectedItems != null && PeoplePicker.SelectedItems.Count > 0)
                {
                    MigrationConfig.Logger.LogInfoMessage($"CheckPermissions: Check Permissions Started");
                    IsBusy = true;
                    InitializeCancellationToken();
                    // The service is disposed when the using block ends, after the awaited call
                    // has finished.
                    using (ISecurityManager securityManagerService = MigrationBaseFactory.GetInstance<ISecurityManager>())
                    {
                        List<SKMRoleAssignment> skmRoleAssignments = await securityManagerService.StartCheckPermissions(Connection, PeoplePicker?.SelectedItems.ToList(), SelectedResource);

                        // An empty list still counts as a result and empties the grid; only null
                        // is treated as failure, and then the previous results stay in place.
                        if (skmRoleAssignments != null)
                            SKMRoleAssignments = new BindableCollection<RoleAssignment>(skmRoleAssignments.Select(i => CreateRoleAssignment(i)).OrderBy(s => s.HeaderName));
                        else
                        {
                            NotifyError(null, $"Unable to check permissions for the {SelectedResource.NodeType} '{SelectedResource.Name}'.", "Check Permissions");
                            ShowNotification();
                        }
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // This handler comes before the general Exception one, so cancellation is reported
                // as cancelled and logged instead of shown as an error.
                OperationCancelled();
                NotifyOperationCancelledMsg("Check Permissions");
                ShowNotification();
                MigrationConfig.Logger.LogException(ex, "");
            }
            catch (Exception ex)
            {
                NotifyError(ex, "", "Check Permissions");
                ShowNotification();
            }
            finally
            {
                IsBusy = false;
                MigrationConfig.Logger.LogInfoMessage($"CheckPermissions: Check Permissions Completed");
            }
        }

        private RoleAssignment CreateRoleAssignment(SKMRoleAssignment sKMRoleAssignment)
        {
            // The header is the name plus the login in brackets, e.g. Name "Site Owners" and
            // LoginName "owners" give "Site Owners (owners)"; a null Member gives " ()" because
            // null concatenates as empty.
            return new RoleAssignment()
            {
                HeaderName = sKMRoleAssignment.Member?.Name + " (" + sKMRoleAssignment.Member?.LoginName + ")",
                SKMRoleAssignment = sKMRoleAssignment
            };
        }


        #endregion
    }
    #region Supported class for ViewModel
    /// <summary>
    /// Display wrapper pairing a header string with the service's role assignment; both setters
    /// raise change notifications so bound views refresh.
    /// </summary>
    public class RoleAssignment : PropertyChangedBase
    {
        #region private variables
        private string headerName;
        private SKMRoleAssignment sKMRoleAssignment;
        #endregion

        #region public properties

        public string HeaderName
        {
            get
            {
                return headerName;
            }
            set
            {
                headerName = value;
                NotifyOfPropertyChange(() => HeaderName);
            }
        }

        public SKMRoleAssignment SKMRoleAssignment
        {
            get
            {
                return sKMRoleAssignment;
            }
            set
            {
                sKMRoleAssignment = value;
                NotifyOfPropertyChange(() => SKMRoleAssignment);
            }
        }
        #endregion

        #region Constructor
        public RoleAssignment() { }
        #endregion
    }
    #endregion
}
