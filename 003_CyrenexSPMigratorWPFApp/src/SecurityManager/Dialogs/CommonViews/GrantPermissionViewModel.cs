/*
 * Drives a dialog that grants SharePoint permissions to people and groups chosen in a people
 * picker. The constructor copies its scope from a GrantVMContext: either a fixed list of
 * SMResource items (when opened from the unique-permissions view) or the live selection of a
 * SiteTreeViewModel, whose changes trigger a reload. GetPermissionLevels asks the security manager
 * service for sharing settings and turns them into two multi-select lists, one of group
 * permissions and one of permission levels. CreateGroup and AddUserPermission open modal dialogs,
 * reload one list and reselect what was created. StartSharing validates and calls GrantPermission
 * or GrantPermissions. All work shares _dialogBase for busy flags, cancellation, notifications and
 * the session report.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.CommonViews
{
    using AutoMapper;
    using Caliburn.Micro;
    using FluentValidation.TestHelper;
    using Cyrenex.SPMigrator.Helper;
    using Cyrenex.SPMigrator.Helper.Common;
    using Cyrenex.SPMigrator.Services.Factory;
    using Cyrenex.SPMigrator.SKModels;
    using Cyrenex.SPMigrator.SKModels.Notifications;
    using Cyrenex.SPMigrator.SKModels.SecurityManager;
    using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
    using Cyrenex.SPMigrator.WPF.App.SecurityManager.SMNotifications;
    using Cyrenex.SPMigrator.WPF.App.Controls;
    using Cyrenex.SPMigrator.WPF.App.Controls.MultiSelectComboBoxControl;
    using Cyrenex.SPMigrator.WPF.App.Dialogs;
    using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
    using Cyrenex.SPMigrator.WPF.App.Models;
    using Cyrenex.SPMigrator.WPF.App.Properties;
    using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.AddPermissionLevelDialog;
    using Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.GroupSettingsDialog;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using static Cyrenex.SPMigrator.Helper.Common.Constants;
    using MessageEvents = Cyrenex.SPMigrator.WPF.App.Messages;

    /// <summary>
    /// Caliburn Screen whose public properties raise change notifications from their setters, so
    /// the view can bind to each of them.
    /// </summary>
    public class GrantPermissionViewModel : Screen
    {
        private bool isLoading;

        /// <summary>
        /// <see cref="IsLoading"/>
        /// </summary>
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        /// <summary>
        /// Connection object
        /// </summary>
        private Connection _connection { get; set; }

        /// <summary>
        /// The <see cref="SelectedResource"/> backing field.
        /// </summary>
        private Resource selectedResource;

        /// <summary>
        /// Gets and Sets the SelectedResource
        /// </summary>
        public Resource SelectedResource
        {
            get => this.selectedResource;
            set
            {
                this.selectedResource = value;
                this.NotifyOfPropertyChange(() => this.SelectedResource);
            }
        }

        /// <summary>
        /// Built by GetPermissionLevels from header, checkbox and button items; when it has any
        /// entries and the dialog is not at list level, index 0 is the "CREATE GROUP" button.
        /// </summary>
        private ObservableCollection<MultiSelectComboBoxItem> skPermissions;

        /// <summary>
        /// Permissions for sharepoint groups
        /// </summary>
        public ObservableCollection<MultiSelectComboBoxItem> SKPermissions
        {
            get => skPermissions;
            set
            {
                skPermissions = value;
                NotifyOfPropertyChange(() => SKPermissions);
            }
        }


        /// <summary>
        /// Usually replaced with a new collection rather than edited in place, so the setter raises
        /// PropertyChanged; adding to the current instance would not raise it.
        /// </summary>
        private ObservableCollection<MultiSelectComboBoxItem> selectedSKPermissions;

        /// <summary>
        /// Selected permissions of sharepoint groups
        /// </summary>
        public ObservableCollection<MultiSelectComboBoxItem> SelectedSKPermissions
        {
            get => selectedSKPermissions;
            set
            {
                selectedSKPermissions = value;
                NotifyOfPropertyChange(() => SelectedSKPermissions);
            }
        }


        private ObservableCollection<MultiSelectComboBoxItem> selectedUserPermissions;

        /// <summary>
        /// Selected permissions of sharepoint users
        /// </summary>
        public ObservableCollection<MultiSelectComboBoxItem> SelectedUserPermissions
        {
            get => selectedUserPermissions;
            set
            {
                selectedUserPermissions = value;
                NotifyOfPropertyChange(() => SelectedUserPermissions);
            }
        }

        /// <summary>
        /// Built by GetPermissionLevels; when it has any entries, index 0 is the "ADD PERMISSION
        /// LEVEL" button followed by optional site headers and the level checkboxes.
        /// </summary>
        private ObservableCollection<MultiSelectComboBoxItem> userPermissions;

        /// <summary>
        /// Permissions for sharepoint user
        /// </summary>
        public ObservableCollection<MultiSelectComboBoxItem> UserPermissions
        {
            get => userPermissions;
            set
            {
                userPermissions = value;
                NotifyOfPropertyChange(() => UserPermissions);
            }
        }

        /// <summary>
        /// When true, StartSharing grants the selected group permissions and IsValid requires at
        /// least one checked group item; when false, the permission levels are used.
        /// </summary>
        private bool isPermissionChecked;

        /// <summary>
        /// Sets permission level
        /// </summary>
        public bool IsPermissionChecked
        {
            get => isPermissionChecked;
            set
            {
                isPermissionChecked = value;
                NotifyOfPropertyChange(() => IsPermissionChecked);
            }
        }

        /// <summary>
        /// Only IsValid reads this flag; it is checked after IsPermissionChecked, so its result
        /// wins when both are true.
        /// </summary>
        private bool isUserPermissionChecked;

        /// <summary>
        /// Sets permission level
        /// </summary>
        public bool IsUserPermissionChecked
        {
            get => isUserPermissionChecked;
            set
            {
                isUserPermissionChecked = value;
                NotifyOfPropertyChange(() => IsUserPermissionChecked);
            }
        }

        /// <summary>
        /// Set in InitializeContext for an ITEM node on SharePoint 2013 outside quick options; when
        /// true, StartSharing passes SelectedResource as the grant target.
        /// </summary>
        private bool isLibrary;

        /// <summary>
        /// Checks whether the selected resource is a library or not
        /// </summary>
        public bool IsLibrary
        {
            get => isLibrary;
            set
            {
                isLibrary = value;
                NotifyOfPropertyChange(() => IsLibrary);
            }
        }

        /// <summary>
        /// The principals in its SelectedItems are the ones granted access, and its SiteUrls limit
        /// where it searches.
        /// </summary>
        private PeoplePicker usersPicker;

        /// <summary>
        /// Users picker control
        /// </summary>
        public PeoplePicker UsersPicker
        {
            get => usersPicker;
            set
            {
                usersPicker = value;
                NotifyOfPropertyChange(() => UsersPicker);
            }
        }

        /// <summary>
        /// True when at least one returned sharing setting has PermissionsVisible set.
        /// </summary>
        private bool showPermissions;

        /// <summary>
        /// Visibility of permissions control
        /// </summary>
        public bool ShowPermissions
        {
            get => showPermissions;
            set
            {
                showPermissions = value;
                NotifyOfPropertyChange(() => ShowPermissions);
            }
        }

        private string errorMsg;

        /// <summary>
        /// Error message to display
        /// </summary>
        public string ErrorMsg
        {
            get => errorMsg;
            set
            {
                errorMsg = value;
                NotifyOfPropertyChange(() => ErrorMsg);
            }
        }

        /// <summary>
        /// Set by IsValid when users are chosen but the active permission list has no checked item.
        /// </summary>
        private bool showErrorMsg;

        /// <summary>
        /// Checks whether to show or hide permission error message
        /// </summary>
        public bool ShowPermissionErrorMsg
        {
            get => showErrorMsg;
            set
            {
                showErrorMsg = value;
                NotifyOfPropertyChange(() => ShowPermissionErrorMsg);
            }
        }

        /// <summary>
        /// Set by IsValid when the picker has no selected principals.
        /// </summary>
        private bool showUserErrorMsg;

        /// <summary>
        /// Checks whether to show or hide user error message
        /// </summary>
        public bool ShowUserErrorMsg
        {
            get => showUserErrorMsg;
            set
            {
                showUserErrorMsg = value;
                NotifyOfPropertyChange(() => ShowUserErrorMsg);
            }
        }

        /// <summary>
        /// Passed unchanged to GrantPermission on the single-resource path; the GrantPermissions
        /// calls do not receive it.
        /// </summary>
        private bool isPropAcknowledgement;

        /// <summary>
        /// Checks whether to show or hide acknowledgement
        /// </summary>
        public bool IsPropAcknowledgement
        {
            get => isPropAcknowledgement;
            set
            {
                isPropAcknowledgement = value;
                NotifyOfPropertyChange(() => IsPropAcknowledgement);
            }
        }

        /// <summary>
        /// Recomputed after each load; the count includes the button item, so any non-empty list
        /// makes it true.
        /// </summary>
        private bool hasSkPermissions;

        /// <summary>
        /// Sets whether site object has sharepoint groups or not
        /// </summary>
        public bool HasSkPermissions
        {
            get => hasSkPermissions;
            set
            {
                hasSkPermissions = value;
                NotifyOfPropertyChange(() => HasSkPermissions);
            }
        }

        /// <summary>
        /// Recomputed after each load from UserPermissions, the button item included.
        /// </summary>
        private bool hasUserPermissions;

        /// <summary>
        /// Sets whether site object has sharepoint users or not
        /// </summary>
        public bool HasUserPermissions
        {
            get => hasUserPermissions;
            set
            {
                hasUserPermissions = value;
                NotifyOfPropertyChange(() => HasUserPermissions);
            }
        }

        /// <summary>
        /// Container for list of permissions.
        /// </summary>
        private List<SharingSetting> rawPermisions;

        /// <summary>
        /// Set to true in InitializeContext.
        /// </summary>
        private bool isExisitingPermission;

        /// <summary>
        /// Checks whether the permission is already granted or not
        /// </summary>
        public bool IsExisitingPermission
        {
            get => isExisitingPermission;
            set
            {
                isExisitingPermission = value;
                NotifyOfPropertyChange(() => IsExisitingPermission);
            }
        }

        /// <summary>
        /// Setting this to true builds a fresh CreateGroupViewModel before notifying; setting it to
        /// false keeps whatever instance already exists.
        /// </summary>
        private bool canCreatePermission;

        public bool CanCreatePermission
        {
            get => canCreatePermission;
            set
            {
                canCreatePermission = value;
                if (value)
                {
                    InitializeCreateGrpViewModel();
                }
                NotifyOfPropertyChange(() => CanCreatePermission);
            }
        }

        /// <summary>
        /// Stays null until CanCreatePermission is set to true, so SetSelectedLevels and
        /// GetPermissions check for null first.
        /// </summary>
        private CreateGroupViewModel createGroupViewModel;

        public CreateGroupViewModel CreateGroupViewModel
        {
            get => createGroupViewModel;
            set
            {
                createGroupViewModel = value;
                NotifyOfPropertyChange(() => CreateGroupViewModel);
            }
        }

        /// <summary>
        /// Identifies the parent view model; it is sent in GroupPermissionsUpdatedMessage after a
        /// successful grant.
        /// </summary>
        private Guid ParentViewModelId { get; set; }

        /// <summary>
        /// Shared dialog host that supplies busy flags, the cancellation token, notifications,
        /// modal popups, the report and closing.
        /// </summary>
        private SecurityManagerDialogBase _dialogBase { get; set; }

        private IMigrationBaseFactory _migrationBaseFactory { get; set; }

        public bool IsFromCreateGrpBtn { get; set; } = false;

        /// <summary>
        /// The <see cref="Title"/> backing field.
        /// </summary>
        private string title;

        /// <summary>
        /// Gets and Sets the Title
        /// </summary>
        public string Title
        {
            get => this.title;
            set
            {
                this.title = value;
                this.NotifyOfPropertyChange(() => this.Title);
            }
        }

        /// <summary>
        /// Resources from the context; they become the scope of CreateGroupViewModel when the
        /// dialog is at list level.
        /// </summary>
        private List<ResourceNode> _selectedSites { get; set; }

        /// <summary>
        /// The <see cref="IsListLibrarySelected"/> backing field.
        /// </summary>
        private bool isListLibrarySelected;

        /// <summary>
        /// Sets <see cref="IsListLibrarySelected"/>
        /// </summary>
        public bool IsListLibrarySelected
        {
            // Besides storing the value, the setter drives CanEnableItemLevel and pushes both
            // level flags to CreateGroupViewModel.
            get => this.isListLibrarySelected;
            set
            {
                this.isListLibrarySelected = value;
                // Unchecking lists sets CanEnableItemLevel to false, which clears IsItemsSelected,
                // because items cannot be included without their lists.
                this.CanEnableItemLevel = value;
                this.SetSelectedLevels();
                this.NotifyOfPropertyChange(() => this.IsListLibrarySelected);
            }
        }

        /// <summary>
        /// The <see cref="IsItemsSelected"/> backing field.
        /// </summary>
        private bool isItemsSelected;

        /// <summary>
        /// Sets <see cref="IsItemsSelected"/>
        /// </summary>
        public bool IsItemsSelected
        {
            // Any change is copied to CreateGroupViewModel through SetSelectedLevels.
            get => this.isItemsSelected;
            set
            {
                this.isItemsSelected = value;
                this.SetSelectedLevels();
                this.NotifyOfPropertyChange(() => this.IsItemsSelected);
            }
        }

        private bool isListLevel;

        /// <summary>
        /// Sets <see cref="IsListLevel"/>
        /// </summary>
        public bool IsListLevel
        {
            // True forces CanEnableItemLevel on; false leaves it as it was.
            get => this.isListLevel; set
            {
                this.isListLevel = value;
                if (value)
                    CanEnableItemLevel = true;
                this.NotifyOfPropertyChange(() => this.IsListLevel);
            }
        }
        private bool canEnableItemLevel;

        /// <summary>
        /// Sets <see cref="CanEnableItemLevel"/>
        /// </summary>
        public bool CanEnableItemLevel
        {
            // Turning this off also clears IsItemsSelected, and that setter syncs
            // CreateGroupViewModel.
            get => this.canEnableItemLevel; set
            {
                this.canEnableItemLevel = value;
                if (!value)
                    IsItemsSelected = false;
                this.NotifyOfPropertyChange(() => this.CanEnableItemLevel);
            }
        }

        /// <summary>
        /// The <see cref="IsFromQuickOptions"/> backing field.
        /// </summary>
        private bool isFromQuickOptions;

        /// <summary>
        /// Sets <see cref="IsFromQuickOptions"/>
        /// </summary>
        public bool IsFromQuickOptions
        {
            // Quick-options mode shortens the Title, disables IsLibrary and sends StartSharing to
            // the multi-resource GrantPermissions path.
            get => this.isFromQuickOptions; set
            {
                this.isFromQuickOptions = value;
                NotifyOfPropertyChange(() => IsFromQuickOptions);
            }
        }

        /// <summary>
        /// Container to check whether this dialog is for site collection or sites
        /// </summary>
        private bool _isSiteCollectionSelected { get; set; }

        /// <summary>
        /// Source of the selected nodes for loading, group creation and sharing; InitializeContext
        /// subscribes to its PropertyChanged.
        /// </summary>
        public SiteTreeViewModel SiteTreeViewModel { get; set; }

        /// <summary>
        /// Last seen count of selected tree nodes; SiteTreeViewModel_PropertyChanged compares it to
        /// detect a new selection.
        /// </summary>
        private int _selectedSitesCount { get; set; }

        private bool canSendEmail;

        /// <summary>
        /// Checks whether to email user or not
        /// </summary>
        public bool CanSendEmail
        {
            get => canSendEmail;
            set
            {
                canSendEmail = value;
                NotifyOfPropertyChange(() => CanSendEmail);
            }
        }

        /// <summary>
        /// Set by SelectedUserChanged: false while an external principal is selected, true
        /// otherwise.
        /// </summary>
        private bool canEnableEmail;

        /// <summary>
        /// Decides whether to show Email check box
        /// </summary>
        public bool CanEnableEmail
        {
            get => canEnableEmail;
            set
            {
                canEnableEmail = value;
                NotifyOfPropertyChange(() => CanEnableEmail);
            }
        }

        private string emailContent;

        /// <summary>
        /// Email content to send to user
        /// </summary>
        public string EmailContent
        {
            get => emailContent;
            set
            {
                emailContent = value;
                NotifyOfPropertyChange(() => EmailContent);
            }
        }

        /// <summary>
        /// True when any returned sharing setting reports CanShare.
        /// </summary>
        private bool canShare;

        /// <summary>
        /// Enables grant permissions button
        /// </summary>
        public bool CanShare
        {
            get => canShare;
            set
            {
                canShare = value;
                NotifyOfPropertyChange(() => CanShare);
            }
        }

        /// <summary>
        /// Decides throughout whether work targets _smResources (UniquePermissionsVM) or the tree's
        /// current selection.
        /// </summary>
        private GrantPermissionVMFrom whereGrantPermissionVMFrom { get; set; }

        /// <summary>
        /// Fixed resource list used for loading, group creation and granting when opened from the
        /// unique-permissions view.
        /// </summary>
        private List<SMResource> _smResources;
        /// <summary>
        /// Initializes GrantPermissionViewModel
        /// </summary>
        /// <param name="migrationBaseFactory"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="grantVMContext"></param>
        /// <param name="isQuickoption"></param>
        /// <param name="isListLvl"></param>
        public GrantPermissionViewModel(IMigrationBaseFactory migrationBaseFactory,
            IEventAggregator eventAggregator,
            GrantVMContext grantVMContext,
            bool isQuickoption = false,
            bool isListLvl = false)
        {
            // Fields are set before InitializeContext runs, because it reads
            // whereGrantPermissionVMFrom, _smResources and SelectedResource.
            whereGrantPermissionVMFrom = grantVMContext.WhereGrantPermissionVMFrom;
            SiteTreeViewModel = grantVMContext.SiteTreeViewModel;
            // IsListLevel goes through its setter, so a true value also turns on
            // CanEnableItemLevel.
            IsListLevel = isListLvl;
            _smResources = grantVMContext.SMResources;
            _connection = grantVMContext.Connection;
            _dialogBase = grantVMContext.DialogBase;
            _selectedSites = grantVMContext.Resources;
            IsFromQuickOptions = isQuickoption;
            _migrationBaseFactory = migrationBaseFactory;
            ParentViewModelId = grantVMContext.ParentViewModelId;
            // Resources must hold at least one entry; the first one becomes SelectedResource and
            // names the dialog.
            SelectedResource = grantVMContext.Resources[0].Resource;
            InitializeContext(grantVMContext, isQuickoption);
        }

        /// <summary>
        /// Initializes all properties
        /// </summary>
        /// <param name="grantVMContext"></param>
        /// <param name="isQuickoption"></param>
        private void InitializeContext(GrantVMContext grantVMContext, bool isQuickoption)
        {
            // The picker searches distinct site collection URLs of _smResources in
            // unique-permissions mode, otherwise the tree's site collection URLs, and looks for
            // users, distribution lists and groups.
            UsersPicker = new PeoplePicker(_migrationBaseFactory, 
                grantVMContext.Connection,
                whereGrantPermissionVMFrom == GrantPermissionVMFrom.UniquePermissionsVM ? _smResources.DistinctBy(p => p.SiteCollectionUrl).Select(s => s.SiteCollectionUrl).ToList() : grantVMContext.SiteTreeViewModel.GetSiteCollectionUrls(),
                true,
                PrincipalType.USER | PrincipalType.SKDISTRIBUTIONLIST | PrincipalType.GROUP,
                false);
            _isSiteCollectionSelected = IsSiteCollectionSelected(grantVMContext);
            // Quick options can span several resources, so only the other mode names the selected
            // resource in the title.
            Title = isQuickoption ? "Grant Permissions" : $"Grant Permissions  for {this.SelectedResource.Name}";
            // Null-conditional access means a null SelectedResource gives false here instead of
            // throwing.
            IsLibrary = SelectedResource?.NodeType == SharePointSiteObject.ITEM && grantVMContext.Connection.SPVersion == SharePointVersion.SP2013 && !IsFromQuickOptions;
            IsExisitingPermission = true;
            CanEnableEmail = false;
            CreateGroupViewModel = null;
            // The subscription makes later tree selection changes reload permissions; the count
            // snapshot is the baseline for detecting them.
            if (SiteTreeViewModel != null)
            {
                _selectedSitesCount = SiteTreeViewModel.SelectedResourceNodes.Count;
                SiteTreeViewModel.PropertyChanged += SiteTreeViewModel_PropertyChanged;
            }
            // The chained assignment gives both selections one shared empty collection instance.
            SelectedUserPermissions = SelectedSKPermissions = new ObservableCollection<MultiSelectComboBoxItem>();
        }

        /// <summary>
        /// Checks wheter site collection url or site url is selected in native tree view
        /// </summary>
        /// <param name="grantVMContext"> the context object <see cref="GrantVMContext"/></param>
        /// <returns></returns>
        private bool IsSiteCollectionSelected(GrantVMContext grantVMContext)
        {
            // The negated condition reduces to NodeType being WEB or APP, so the result is true
            // when any resource is a WEB, APP or SUBSITE node.
            return grantVMContext.Resources.Any(r => !(r.Resource.NodeType != SharePointSiteObject.WEB && r.Resource.NodeType != SharePointSiteObject.APP) ||
                    r.Resource.NodeType == SharePointSiteObject.SUBSITE);
        }

        /// <summary>
        /// Listens to selection changes and updates respective properties
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SiteTreeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs for every property change on the tree, but acts only when the selected count
            // differs from the snapshot and the tree flags a node change; swapping one site for
            // another keeps the count and does nothing.
            var resourceCount = SiteTreeViewModel.SelectedResourceNodes.Count;
            if (_selectedSitesCount != resourceCount && SiteTreeViewModel.isSelectedNodesChanged)
            {
                _selectedSitesCount = resourceCount;
                // The group view model holds the old selection as its scope, so it is rebuilt for
                // the new nodes.
                if (CanCreatePermission)
                    InitializeCreateGrpViewModel();

                // Clears the chosen principals, since they were resolved against the previous site
                // collections.
                UsersPicker.SelectedItems = new BindableCollection<SMPrincipal>();
                // Setting a space and then the empty string makes SearchText change even when it
                // was already empty, so anything reacting to it runs and the box ends empty.
                UsersPicker.SearchText = " ";
                UsersPicker.SearchText = string.Empty;
                // Site URLs come from the tree here, in either mode.
                UsersPicker.SiteUrls = SiteTreeViewModel.GetSiteCollectionUrls();
                this.SelectedSKPermissions = this.SelectedUserPermissions = new ObservableCollection<MultiSelectComboBoxItem>();
                // async void handler; GetPermissionLevels catches its own exceptions and reports
                // them through _dialogBase.
                await GetPermissionLevels();
            }
        }

        /// <summary>
        /// Method is to controll the default setting 
        /// </summary>
        public void SelectedUserChanged()
        {
            // Any external principal forces email on and hides the choice; otherwise the checkbox
            // is enabled but CanSendEmail keeps its current value.
            if (UsersPicker.SelectedItems.Any(s => s.PrincipalType == PrincipalType.EXTERNAL))
            {
                CanSendEmail = true;
                CanEnableEmail = false;
            }
            else
            {
                CanEnableEmail = true;
            }
        }

        /// <summary>
        /// Gets available permission levels
        /// </summary>
        /// <returns></returns>
        public async Task GetPermissionLevels(bool includeGroups = true, bool includePermissions = true, bool showBusyIndicator = true)
        {
            // includeGroups and includePermissions are sent to the service and also decide which
            // list is rebuilt; showBusyIndicator sets IsBusy, so CreateGroup and AddUserPermission
            // reload without it.
            try
            {
                _dialogBase.MigrationConfig.Logger.LogInfoMessage("GetPermissionLevels: Get PermissionLevels Started");
                _dialogBase.IsBusy = showBusyIndicator;
                // A fresh token is set up for each load so a cancelled earlier load does not
                // cancel this one.
                _dialogBase.InitializeCancellationToken();

                // The service instance is disposed when the using block ends, including on
                // exceptions.
                using (var securityMgr = _migrationBaseFactory.GetInstance<Services.Contracts.SecurityManager.ISecurityManager>())
                {
                    List<SharingSetting> sharingSettings;

                    // Unique-permissions mode queries the fixed resources; otherwise the resources
                    // of the currently selected tree nodes are queried.
                    if (whereGrantPermissionVMFrom == GrantPermissionVMFrom.UniquePermissionsVM)
                    {
                        sharingSettings = await securityMgr.GetSharingSettings(this._connection, _smResources, includeGroups, includePermissions);
                    }
                    else
                    {
                        sharingSettings = await securityMgr.GetSharingSettings(this._connection, this.SiteTreeViewModel.SelectedResourceNodes.Select(s => s.Resource).ToList(), includeGroups, includePermissions);
                    }

                    // Kept for AddUserPermission, which passes the first non-null
                    // PermissionLevelPermissions to its dialog.
                    rawPermisions = sharingSettings;
                    ShowPermissions = sharingSettings?.Any(s => s.PermissionsVisible) ?? false;
                    // External email entry follows only the first setting; a null or empty result
                    // disables it.
                    UsersPicker.AllowExternalEmails = sharingSettings?.FirstOrDefault()?.AllowEmailAddresses ?? false;
                    CanShare = sharingSettings.Any(s => s.CanShare);

                    // With no settings at all, the selections are cleared and both lists keep
                    // their previous contents.
                    if (rawPermisions?.Count() > 0)
                    {
                        var skpermissions = new List<MultiSelectComboBoxItem>();
                        var userPermissions = new List<MultiSelectComboBoxItem>();

                        foreach (var item in rawPermisions)
                        {
                            // Each flag decides whether this site contributes a header and items
                            // to the matching list.
                            bool canAddSkPerms = item.GroupPermissions.Count > 0;
                            bool canAddUserPerms = item.PermissionLevelPermissions.Count > 0;

                            // Outside list level, when the tree selection is not exactly one node,
                            // each site's items are grouped under a header named after its
                            // SiteUrl; with two sites the group list reads button, header A, A's
                            // groups, header B, B's groups.
                            if (!IsListLevel && SiteTreeViewModel.SelectedResourceNodes.Count != 1)
                            {
                                if (canAddSkPerms)
                                    skpermissions.Add(new MultiSelectComboBoxItem() { DataItem = new SMPermissionLevel() { Name = item.SiteUrl }, ItemType = ComboBoxItemType.Header });

                                if (canAddUserPerms)
                                    userPermissions.Add(new MultiSelectComboBoxItem() { DataItem = new SMPermissionLevel() { Name = item.SiteUrl }, ItemType = ComboBoxItemType.Header });
                            }
                            // At list level no group items are added, so the group list stays
                            // empty and gets no button.
                            if (!IsListLevel && canAddSkPerms)
                            {
                                // Items are sorted by name within each site; Id joins the
                                // permission ID and SiteUrl so equal IDs on different sites stay
                                // distinct, and CreateGroup matches against this Id.
                                skpermissions.AddRange(new List<MultiSelectComboBoxItem>(item.GroupPermissions.OrderBy(s => s.Name).Select(p => new MultiSelectComboBoxItem() { DataItem = p, Id = p.ID + p.SiteUrl })));
                            }

                            if (canAddUserPerms)
                                userPermissions.AddRange(new List<MultiSelectComboBoxItem>(item.PermissionLevelPermissions.OrderBy(s => s.Name).Select(p => new MultiSelectComboBoxItem() { DataItem = p, Id = p.ID + p.SiteUrl })));
                        }

                        // The button goes first; the Skip(1) further down relies on it being at
                        // index 0.
                        if (skpermissions?.Count > 0 && !IsListLevel)
                            skpermissions.Insert(0, new MultiSelectComboBoxItem() { DataItem = "Create Group".ToUpper(), ItemType = ComboBoxItemType.Button });

                        // A list is replaced only when its flag is set, so a reload of one list
                        // leaves the other list's contents untouched.
                        if (includeGroups) SKPermissions = new ObservableCollection<MultiSelectComboBoxItem>(skpermissions);

                        if (userPermissions?.Count > 0)
                            userPermissions.Insert(0, new MultiSelectComboBoxItem() { DataItem = "ADD PERMISSION LEVEL", ItemType = ComboBoxItemType.Button });

                        if (includePermissions) UserPermissions = new ObservableCollection<MultiSelectComboBoxItem>(userPermissions);

                        userPermissions = skpermissions = null;
                        // Both checks include the button item, so a list holding only the button
                        // still counts as having permissions.
                        HasSkPermissions = SKPermissions != null && skPermissions.Count > 0;
                        HasUserPermissions = UserPermissions != null && UserPermissions.Count > 0;

                        if (rawPermisions != null)
                        {
                            // Uses the first sharing setting that reports a preselected
                            // permission.
                            var permission = rawPermisions.FirstOrDefault(s => s.GetSelectedPermissions() != null)?.GetSelectedPermissions();

                            if (permission != null)
                            {
                                // A preselected group checks the group option when the group list
                                // has entries, else falls back to the permission-level option, and
                                // selects that group.
                                if (permission.SPSiteObject == SharePointSiteObject.GROUP)
                                {
                                    IsPermissionChecked = HasSkPermissions;
                                    IsUserPermissionChecked = !HasSkPermissions;
                                    SelectedSKPermissions = new ObservableCollection<MultiSelectComboBoxItem>() { new MultiSelectComboBoxItem() { DataItem = permission, Id = permission.ID + permission.SiteUrl } };
                                }
                                else
                                {
                                    // A non-group preselection checks the level option and, when
                                    // groups exist, selects the entry after the button, which is a
                                    // header when site headers were added.
                                    IsUserPermissionChecked = true;
                                    if (SKPermissions != null && SKPermissions.Count > 1)
                                        SelectedSKPermissions = new ObservableCollection<MultiSelectComboBoxItem>() { SKPermissions.Skip(1).FirstOrDefault() };
                                }
                            }
                            else
                            {
                                // With nothing preselected, the group option wins when groups
                                // exist; the level option is checked only when there are no groups
                                // but there are levels.
                                IsPermissionChecked = HasSkPermissions;
                                IsUserPermissionChecked = !HasSkPermissions && HasUserPermissions;
                            }
                        }
                    }
                    else
                    {
                        this.SelectedSKPermissions = this.SelectedUserPermissions = new ObservableCollection<MultiSelectComboBoxItem>();
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // A cancelled load is reported and logged, but the dialog stays open.
                _dialogBase.OperationCancelled();
                _dialogBase.NotifyOperationCancelledMsg("Grant Permissions");
                _dialogBase.ShowNotification();
                _dialogBase.MigrationConfig.Logger.LogException(ex);
            }
            catch (SMException ex)
            {
                // The SMException decides whether to show the error and whether the dialog may
                // stay open.
                if (ex.CanNotify)
                {
                    _dialogBase.NotifyError(ex, "");
                    _dialogBase.ShowNotification();
                }
                if (!ex.CanProceed)
                    _dialogBase.Close();
            }
            catch (Exception ex)
            {
                // Any other failure is shown and closes the dialog.
                _dialogBase.NotifyError(ex, "");
                _dialogBase.ShowNotification();
                _dialogBase.Close();
            }
            finally
            {
                // Runs on success, cancel and error, ending the busy state started above.
                _dialogBase.OperationCompleted();
                _dialogBase.MigrationConfig.Logger.LogInfoMessage("GetPermissionLevels: Get PermissionLevels Completed");
            }
        }

        /// <summary>
        /// Get permissions for the selected app
        /// </summary>
        /// <returns></returns>
        public async Task GetPermissions()
        {
            // Loads the group view model's permissions once; a non-null Permissions list means
            // they were already loaded.
            if (CreateGroupViewModel != null && CreateGroupViewModel.Permissions == null)
            {
                await CreateGroupViewModel.GetPermissions();
            }
        }

        /// <summary>
        /// Deletes user on swipe delete
        /// </summary>
        /// <param name="principal"></param>
        public void DeleteSelectedUser(SMPrincipal principal)
        {
            // The selected item is cleared first, then the collection is copied into a new
            // instance so the SelectedItems setter runs and the view refreshes.
            UsersPicker.SelectedItem = null;
            UsersPicker.SelectedItems.Remove(principal);
            UsersPicker.SelectedItems = new BindableCollection<SMPrincipal>(UsersPicker.SelectedItems);
        }

        /// <summary>
        /// Deletes user on backspace key
        /// </summary>
        public void EditorKeyUp()
        {
            // The method does not check which key was released; it removes the last selected
            // principal whenever at least one is selected and the search text is empty.
            if (UsersPicker.SelectedItems.Count > 0 && string.IsNullOrEmpty(UsersPicker.SearchText))
            {
                DeleteSelectedUser(UsersPicker.SelectedItems.LastOrDefault());
            }
        }

        /// <summary>
        /// Sets selected resource levels
        /// </summary>
        private void SetSelectedLevels()
        {
            // Keeps the list and item flags of the embedded group view model equal to this
            // dialog's flags.
            if (CreateGroupViewModel != null)
            {
                CreateGroupViewModel.IsListLibrarySelected = IsListLibrarySelected;
                CreateGroupViewModel.IsItemsSelected = IsItemsSelected;
            }
        }

        /// <summary>
        /// Creates new instances of create group
        /// </summary>
        public async void InitializeCreateGrpViewModel()
        {
            // Setting null first and then a new instance raises two notifications, so the view
            // drops the old view model before binding the new one.
            this.CreateGroupViewModel = null;
            // Scope is the context resources at list level and the tree's current selection
            // otherwise; a non-unique origin passes the default CreateGroupVMFrom value.
            this.CreateGroupViewModel = new CreateGroupViewModel(_migrationBaseFactory, null, this._connection, Guid.NewGuid(), _dialogBase, whereGrantPermissionVMFrom == GrantPermissionVMFrom.UniquePermissionsVM ? CreateGroupVMFrom.UniquePermissionsVM : default(CreateGroupVMFrom), this.IsListLevel ? _selectedSites : SiteTreeViewModel.SelectedResourceNodes, this.IsListLevel, this._smResources?.Cast<SMResource>().ToList())
            {
                IsFromGrantPermissionView = true,
                IsListLibrarySelected = IsListLibrarySelected,
                IsItemsSelected = IsItemsSelected
            };
            // async void: permissions for the new view model load after the caller has already
            // returned.
            await this.CreateGroupViewModel.GetPermissions();
        }

        #region Operations

        /// <summary>
        /// Creates group
        /// </summary>
        public async void CreateGroup()
        {
            try
            {
                _dialogBase.MigrationConfig.Logger.LogInfoMessage("CreateGroup: CreateGroup Started");
                // A new token is set up before the dialog opens, so the steps below use this
                // operation's token.
                _dialogBase.IsLoading = true;
                _dialogBase.InitializeCancellationToken();

                // The nested initializer marks the dialog's inner CreateGroupViewModel as opened
                // from this view and from the create button; its permissions load before the popup
                // shows.
                var groupSettingsDialog = new GroupSettingsDialogViewModel(_migrationBaseFactory, _dialogBase.EventAggregator, null, this._connection, Guid.NewGuid(), whereGrantPermissionVMFrom == GrantPermissionVMFrom.UniquePermissionsVM ? CreateGroupVMFrom.UniquePermissionsGroupSettingsVM : CreateGroupVMFrom.Groups, this.SiteTreeViewModel.SelectedResourceNodes, false, _smResources)
                { CreateGroupViewModel = { IsFromCreateGrpBtn = true, IsFromGrantPermissionView = true } };
                await groupSettingsDialog.GetPermissions();
                var groupSettingsDialogResult = await _dialogBase.DialogManager.ShowModalPopup(groupSettingsDialog, _dialogBase);
                // Only OK continues; Data then holds the created groups as a List of
                // SMPermissionLevel.
                if (groupSettingsDialogResult.Result == MetroDialogResult.Ok)
                {
                    // Setting null first means the reload assigns a new list, which raises a
                    // change notification.
                    SKPermissions = null;
                    var skPermissions = (List<SMPermissionLevel>)groupSettingsDialogResult.Data;
                    // The current selection is kept by reference; any selection
                    // GetPermissionLevels sets during the reload is replaced by this collection
                    // afterwards.
                    var selection = SelectedSKPermissions;
                    // Reloads only groups, without the busy indicator, so the permission-level
                    // list stays as it is.
                    await GetPermissionLevels(true, false, false);
                    if (skPermissions != null)
                        foreach (var skPermission in skPermissions)
                        {
                            // Built Ids get a "group:" prefix unless the ID already contains
                            // "group"; ID "12" gives "group:12" followed by the site URL, which
                            // must equal an item Id from the reload.
                            foreach (var item in SKPermissions.Where(u => u.Id == (!skPermission.ID.Contains("group") ? "group:" : string.Empty) + skPermission.ID + skPermission.SiteUrl))
                            {
                                selection.Add(item);
                            }
                        }

                    // A new collection is assigned so the setter notifies the view of the added
                    // groups.
                    SelectedSKPermissions = new ObservableCollection<MultiSelectComboBoxItem>(selection);
                }
                groupSettingsDialog = null;
            }
            catch (OperationCanceledException ex)
            {
                _dialogBase.OperationCancelled();
                _dialogBase.NotifyOperationCancelledMsg("Grant Permissions");
                _dialogBase.ShowNotification();
                _dialogBase.MigrationConfig.Logger.LogException(ex);
            }
            catch (Exception ex)
            {
                // Other failures are only logged and the dialog stays open.
                _dialogBase.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                _dialogBase.OperationCompleted();
                _dialogBase.MigrationConfig.Logger.LogInfoMessage("CreateGroup: CreateGroup Completed");
            }
        }

        /// <summary>
        /// Creates permissions for user
        /// </summary>
        public async void AddUserPermission()
        {
            try
            {
                _dialogBase.IsLoading = true;
                _dialogBase.InitializeCancellationToken();

                // The dialog receives the tree selection, the first non-null set of existing
                // levels from the last load and the unselected nodes.
                var addPermissionLevelDialog = new AddPermissionLevelDialogViewModel(_migrationBaseFactory, _dialogBase.EventAggregator, this.SiteTreeViewModel.SelectedResourceNodes, this._connection, rawPermisions.Select(s => s.PermissionLevelPermissions).FirstOrDefault(p => p != null), false, false,  this.SiteTreeViewModel.GetUnSelectResourceNodes());
                await addPermissionLevelDialog.FetchPermissionLevels(null, _smResources);
                // The busy indicator is cleared before the popup opens.
                _dialogBase.IsBusy = false;
                var addPermissionLevelDialogResult = await _dialogBase.DialogManager.ShowModalPopup(addPermissionLevelDialog, _dialogBase);
                // Continues only on OK with data, which holds the new levels as a List of
                // SMPermissionLevel.
                if (addPermissionLevelDialogResult.Result == MetroDialogResult.Ok && addPermissionLevelDialogResult.Data != null)
                {
                    UserPermissions = null;
                    var skPermissions = (List<SMPermissionLevel>)addPermissionLevelDialogResult.Data;
                    var selection = SelectedUserPermissions;
                    // Reloads only permission levels, without the busy indicator, leaving the
                    // group list as it is.
                    await GetPermissionLevels(false, true, false);
                    foreach (var skPermission in skPermissions)
                    {
                        // SharePoint 2010 levels are matched by display text: name "Contribute"
                        // with description "Can edit" is compared as "Contribute - Can edit", and
                        // an empty description compares just the name; headers and the button are
                        // skipped.
                        if (_connection.SPVersion == SharePointVersion.SP2010)
                        {
                            var item = UserPermissions.Where(s => s.ItemType != ComboBoxItemType.Header && s.ItemType != ComboBoxItemType.Button).FirstOrDefault(u => ((SMPermissionLevel)u.DataItem).Name.EqualInvariant(skPermission.Name + (string.IsNullOrEmpty(skPermission.Description) ? string.Empty : " - " + skPermission.Description)));
                            if (item != null)
                                selection.Add(item);
                        }
                        else
                        {
                            // Other versions match by Id, adding a "role:" prefix when the ID
                            // lacks "role"; the selection receives a new item with the matched
                            // DataItem and that built Id.
                            var item = UserPermissions.FirstOrDefault(u => u.Id == (!skPermission.ID.Contains("role") ? "role:" : string.Empty) + skPermission.ID + skPermission.SiteUrl);
                            if (item != null)
                                selection.Add(new MultiSelectComboBoxItem() { DataItem = item.DataItem, Id = (!skPermission.ID.Contains("role") ? "role:" : string.Empty) + skPermission.ID + skPermission.SiteUrl });
                        }
                    }

                    SelectedUserPermissions = new ObservableCollection<MultiSelectComboBoxItem>(selection);
                    // Switches the dialog to permission levels, since the user just chose new
                    // ones.
                    IsUserPermissionChecked = true;
                }
                addPermissionLevelDialog = null;
            }
            catch (OperationCanceledException ex)
            {
                _dialogBase.OperationCancelled();
                _dialogBase.NotifyOperationCancelledMsg("Add User Permission");
                _dialogBase.ShowNotification();
                _dialogBase.MigrationConfig.Logger.LogException(ex);
            }
            catch (Exception ex)
            {
                _dialogBase.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                // Runs after success, cancel or error, ending the loading state set at the start.
                _dialogBase.OperationCompleted();
            }
        }

        /// <summary>
        /// Grant sharepoint permission
        /// </summary>
        /// <returns></returns>
        public async void StartSharing()
        {
            // At least one tree node must be selected, even in unique-permissions mode where the
            // fixed resources are granted instead.
            if (SiteTreeViewModel.SelectedResourceNodes.Count > 0)
            {
                // Users and permissions are validated first, then the host checks the web
                // selection with the node count, list level and on-premises information.
                if (IsValid() && _dialogBase.IsAnyWebSelected(this.SiteTreeViewModel.SelectedResourceNodes?.Count ?? 0, this.SiteTreeViewModel.IsListLevel, this.SiteTreeViewModel.IsOnlyOnPromiseWebApplicationsSelected()))
                {
                    try
                    {
                        _dialogBase.MigrationConfig.Logger.LogInfoMessage("StartSharing: Start Sharing Started");
                        _dialogBase.IsLoading = true;
                        _dialogBase.InitializeCancellationToken();

                        using (var securityMngr = _migrationBaseFactory.GetInstance<Services.Contracts.SecurityManager.ISecurityManager>())
                        {
                            bool isSuccess = false;

                            if (IsPermissionChecked)
                            {
                                var permissions = SelectedSKPermissions.Where(s => s.ItemType != ComboBoxItemType.Header && s.ItemType != ComboBoxItemType.Button).Select(s => s.DataItem).Cast<SMPermissionLevel>().ToList();

                                // Granting groups to a principal that is itself a group is
                                // refused; the return still runs the finally block, which shows
                                // this error and ends the busy state.
                                if (permissions != null && permissions.Any(permission => permission.SPSiteObject == SharePointSiteObject.GROUP || permission.ID.Contains("group")) && UsersPicker.SelectedItems.Any(u => u.PrincipalType == PrincipalType.GROUP))
                                {
                                    _dialogBase.NotifyError(null, "Sharing failed: SharePoint groups cannot contain other SharePoint groups." +
                                        "Remove the SharePoint group from the users text box and try again.");
                                    return;
                                }
                            }

                            // The report is created before granting; the finally block updates it
                            // whether the grant succeeds, fails or is cancelled.
                            await this._dialogBase.CreateReport(SecurityActionType.GRANT_PERMISSION, SecuritySessionType.GRANT_PERMISSION);

                            // The single-resource path: neither quick options nor
                            // unique-permissions mode.
                            if (!IsFromQuickOptions && whereGrantPermissionVMFrom != GrantPermissionVMFrom.UniquePermissionsVM)
                            {
                                // Headers and buttons are dropped, leaving the permission objects
                                // of the active list.
                                var permissions = IsPermissionChecked ? SelectedSKPermissions?.Where(s => s.ItemType != ComboBoxItemType.Header && s.ItemType != ComboBoxItemType.Button).Select(s => s.DataItem).Cast<SMPermissionLevel>().ToList() :
                                    SelectedUserPermissions?.Where(s => s.ItemType != ComboBoxItemType.Header && s.ItemType != ComboBoxItemType.Button).Select(s => s.DataItem).Cast<SMPermissionLevel>().ToList();

                                var options = new SMOptions()
                                {
                                    CanIncludeItems = IsItemsSelected,
                                    CanIncludeLists = IsListLibrarySelected,
                                    CanSendEmail = CanSendEmail,
                                    EmailContent = EmailContent,
                                    CanGrantDefaultPermission = permissions?.Count == 0
                                };

                                // The target is SelectedResource when it is a library, item, list
                                // or Library node; otherwise null is passed and only the site URL
                                // identifies the target.
                                isSuccess = await securityMngr.GrantPermission(this._connection, selectedResource.SiteUrl,
                                UsersPicker.SelectedItems.ToList(),
                                permissions,
                                IsPropAcknowledgement,
                                options,
                                IsLibrary || SelectedResource.NodeType == SharePointSiteObject.ITEM || SelectedResource.NodeType == SharePointSiteObject.LIST || SelectedResource.NodeType == SharePointSiteObject.Library ? SelectedResource : null
                                );
                            }
                            else
                            {
                                // A null level selection becomes an empty list, which turns
                                // CanGrantDefaultPermission on.
                                var permissions = IsPermissionChecked ? SelectedSKPermissions.Where(s => s.ItemType != ComboBoxItemType.Header && s.ItemType != ComboBoxItemType.Button).Select(s => s.DataItem).Cast<SMPermissionLevel>().ToList() :
                                    SelectedUserPermissions != null ? SelectedUserPermissions.Where(s => s.ItemType != ComboBoxItemType.Header && s.ItemType != ComboBoxItemType.Button).Select(s => s.DataItem).Cast<SMPermissionLevel>().ToList() : new List<SMPermissionLevel>();

                                var options = new SMOptions()
                                {
                                    CanIncludeSubSites = this.SiteTreeViewModel.CanSelectSubWebs,
                                    CanIncludeItems = IsItemsSelected,
                                    CanIncludeLists = IsListLibrarySelected,
                                    CanSendEmail = CanSendEmail,
                                    EmailContent = EmailContent,
                                    CanGrantDefaultPermission = permissions?.Count == 0
                                };

                                if (whereGrantPermissionVMFrom == GrantPermissionVMFrom.UniquePermissionsVM)
                                {
                                    // Subsites are never included for the fixed unique-permission
                                    // resources, whatever the tree allows.
                                    options.CanIncludeSubSites = false;

                                    isSuccess = await securityMngr.GrantPermissions(this._connection,
                                    _smResources,
                                    UsersPicker.SelectedItems.ToList(),
                                    IsPermissionChecked,
                                    permissions,
                                    options);
                                }
                                else
                                {
                                    // Otherwise the resources currently selected in the tree are
                                    // granted.
                                    var resources = this.SiteTreeViewModel.GetSelectedResources();

                                    isSuccess = await securityMngr.GrantPermissions(this._connection,
                                    resources,
                                    UsersPicker.SelectedItems.ToList(),
                                    IsPermissionChecked,
                                    permissions,
                                    options);
                                }

                            }

                            // A false result shows an error with a link to the session report, and
                            // the dialog stays open.
                            if (isSuccess == false)
                            {
                                _dialogBase.NotifyError(null, SMNotificationMessages.ErrorGrantPermissions,
                                    "Grant Permissions", new OpenSMReportsMessage
                                    {
                                        SecuritySessionReport = _migrationBaseFactory.MigrationConfig.SecurityMangerReport
                                    });
                            }
                            else
                            {
                                _dialogBase.NotifySuccess(SMNotificationMessages.SuccessGrantPermissions, "Grant Permissions",
                                    new OpenSMReportsMessage { SecuritySessionReport = _migrationBaseFactory.MigrationConfig.SecurityMangerReport });

                                // Success tells the parent view model, by its id, to refresh;
                                // ListId is set only for item, list or Library nodes.
                                _dialogBase.EventAggregator.PublishOnUIThread(new MessageEvents.SecurityManager.GroupPermissionsUpdatedMessage
                                {
                                    ListId = SelectedResource.NodeType == SharePointSiteObject.ITEM || SelectedResource.NodeType == SharePointSiteObject.LIST || SelectedResource.NodeType == SharePointSiteObject.Library ? SelectedResource.ID : null,
                                    ViewModelId = ParentViewModelId
                                });
                                _dialogBase.CloseOnComplete();
                            }
                        }
                    }
                    catch (OperationCanceledException ex)
                    {
                        _dialogBase.OperationCancelled();
                        _dialogBase.NotifyOperationCancelledMsg("Grant Permissions", new OpenSMReportsMessage
                        {
                            SecuritySessionReport = _dialogBase.MigrationConfig.SecurityMangerReport
                        });
                        _dialogBase.MigrationConfig.Logger.LogException(ex);
                    }
                    catch (Exception ex)
                    {
                        _dialogBase.NotifyError(ex, "Unable to grant permissions.",
                            "Grant Permissions", new OpenSMReportsMessage
                            {
                                SecuritySessionReport = _dialogBase.MigrationConfig.SecurityMangerReport
                            });
                    }
                    finally
                    {
                        // Runs after success, failure, cancel, or the group-in-group return, so
                        // the report and notifications are always brought up to date.
                        await _dialogBase.UpdateReport();
                        _dialogBase.ShowNotification();
                        _dialogBase.OperationCompleted();
                        _dialogBase.MigrationConfig.Logger.LogInfoMessage("StartSharing: Start Sharing Completed");
                    }
                }
            }
            else
            {
                // The wording depends on whether the dialog works on lists or on sites.
                _dialogBase.NotifyInformation(this.IsListLevel ? "Please select at least one list" : "Please select at least one site", "Information");
                _dialogBase.ShowNotification();
            }
        }

        #endregion Operations


        /// <summary>
        /// Validates selected permissions and users
        /// </summary>
        /// <returns></returns>
        private bool IsValid()
        {
            // Both error flags are cleared first, so only the current problem is shown.
            ShowPermissionErrorMsg = false;
            ShowUserErrorMsg = false;
            // No principals fails at once, setting only the user error.
            if (UsersPicker.SelectedItems != null && UsersPicker.SelectedItems.Count == 0)
            {
                ShowUserErrorMsg = true;
                return !ShowUserErrorMsg;
            }
            else if (this.UsersPicker.SelectedItems.Count > 0)
            {
                bool result = true;
                // Only checkbox items count, so a selection holding just the button or a header
                // fails; a null selection also fails because null is not greater than zero.
                if (IsPermissionChecked)
                    result = SelectedSKPermissions?.Count(s => s.ItemType == ComboBoxItemType.CheckBox) > 0;
                // Checked after the group test, so it overwrites that result when both options are
                // on.
                if (IsUserPermissionChecked)
                    result = SelectedUserPermissions?.Count(s => s.ItemType == ComboBoxItemType.CheckBox) > 0;

                // The error flag is the inverse of the result; with neither option checked the
                // result stays true.
                ShowPermissionErrorMsg = !result;
                return result;
            }
            return true;
        }

        /// <summary>
        /// Creates sharepoint people info
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        private SMPrincipal createSkPeolpleInfo(SKUser member)
        {
            // Only users, AD groups and SharePoint groups are mapped; any other object type
            // returns null.
            switch (member.SPSiteObject)
            {
                case SharePointSiteObject.ADGROUP:
                case SharePointSiteObject.USER:
                    SMUser user = new SMUser
                    {
                        Id = member.ID.ConvertToInt32(),
                        LoginName = member.LoginName,
                        Name = member.Name,
                        PrincipalType = member.SPSiteObject == SharePointSiteObject.ADGROUP ? PrincipalType.SKDISTRIBUTIONLIST : PrincipalType.USER,
                        Email = member.Email,
                        IsSiteAdmin = member.IsSiteAdmin
                    };
                    return user;

                case SharePointSiteObject.GROUP:
                    SMGroup grp = new SMGroup
                    {
                        Id = member.ID.ConvertToInt32(),
                        LoginName = member.LoginName,
                        Name = member.Name,
                        Description = member.Description,
                        PrincipalType = PrincipalType.GROUP
                    };
                    return grp;

                default:
                    return null;
            }
        }
    }
}
