/*
 * Backs a dialog that edits sharing settings for one site collection, or applies one set of
 * settings to several. The constructor keeps the site list and tenant settings and picks single-
 * or multi-level mode from the list size. FetchCurrentSiteCollSettingsInfoAsync then reloads the
 * single site's settings from ISecurityManager, and PrepareSettings fills the bound properties.
 * Setters cascade: SharingCapabilities, the two checkbox properties, SelectedIndex and
 * IsMultiLevel each recompute related properties, so the order of assignments matters.
 * SaveShareSettingsAsync copies the bound values onto every settings object in the list and sends
 * them in one update, with a security report created before it and updated after.
 */
namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.SiteSharing
{
    using Caliburn.Micro;
    using Cyrenex.SPMigrator.Helper.Common;
    using Cyrenex.SPMigrator.Helper.ConfigPackage;
    using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
    using Cyrenex.SPMigrator.Services.Factory;
    using Cyrenex.SPMigrator.SKModels;
    using SharingCapabilities = Cyrenex.SPMigrator.SKModels.Governance.SharingCapabilities;
    using Cyrenex.SPMigrator.SKModels.Notifications;
    using Cyrenex.SPMigrator.SKModels.SecurityManager;
    using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
    using Cyrenex.SPMigrator.WPF.App.SecurityManager.SMNotifications;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// ViewModel for sharing settings dialog.
    /// </summary>
    public class SharingSettingsDialogViewModel : SecurityManagerDialogBase
    {
        /// <summary>
        /// Chooses which domain list is edited: 0 means block list and any other value means allow
        /// list, as SaveShareSettingsAsync maps it.
        /// </summary>
        private int selectedIndex = 0;
        private Connection _connection;
        /// <summary>
        /// Whether members can share. FetchStatus fills it, and SaveShareSettingsAsync writes it to
        /// MembersCanShare on every entry.
        /// </summary>
        private bool canAllowedSharing;
        private bool canEnableDontAllow = true;
        private SharingCapabilities sharingCapabilities;
        /// <summary>
        /// These capability flags start true, and only EnableOrDisableSharingCapabilities turns
        /// them off, when the tenant capability is more restrictive.
        /// </summary>
        private bool canEnableExternalUserSharingOnly = true;
        private bool canExternalUserAndGuestSharing = true;
        private bool canExistingExternalUserSharingOnly = true;
        private SharingLinkType sharingLinkType;
        private SharingPermissionType sharingPermissionType;
        private bool isLimitExternalSharingChecked;
        /// <summary>
        /// Holds the tenant's domain list when the tenant already restricts domains. DomainText
        /// holds the site list that is edited and saved.
        /// </summary>
        private string domain;
        private string domainText;
        private bool canEnableAllowOrBlockedDomains;
        private bool isSharingLinkTypeChecked;
        private bool isSharingPermissionTypeChecked;
        private bool canEnableAnonymousAccess;
        private string linkTypeText;
        private string linkPermissionText;
        private TenantSharingSettings _tenantSharingSettings;
        /// <summary>
        /// Every site collection the dialog edits. In multi-level mode each entry receives the same
        /// values on save.
        /// </summary>
        private List<SiteCollSharingSettings> _siteCollectionSettingsInfos;
        /// <summary>
        /// Starts as the first list entry. In single-level mode it is replaced by freshly fetched
        /// settings, which is why the save writes it back into slot 0.
        /// </summary>
        private SiteCollSharingSettings _siteCollSharingSettings;
        /// <summary>
        /// True when more than one site collection is passed in. This mode skips the per-site fetch
        /// and starts from tenant values.
        /// </summary>
        private bool isMultiLevel;
        private bool showMembersharingSettings;
        /// <summary>
        /// Message about the tenant's capability limit. It is null unless the tenant allows only
        /// existing or only external-user sharing.
        /// </summary>
        private string sharingCapabilityErrorMsg;

        /// <summary>
        /// Get and set selected index.
        /// </summary>
        public int SelectedIndex
        {
            get => selectedIndex;

            set
            {
                selectedIndex = value;
                // Switching lists reloads DomainText from the current site's block list (0) or
                // allow list (other), replacing whatever the text box held.
                SetDomainText(value);
                NotifyOfPropertyChange(() => SelectedIndex);
            }
        }

        /// <summary>
        /// Get and set CanAllowedSharing.
        /// </summary>
        public bool CanAllowedSharing
        {
            get => canAllowedSharing;

            set
            {
                canAllowedSharing = value;
                NotifyOfPropertyChange(() => CanAllowedSharing);
            }
        }

        /// <summary>
        /// Get and set CanEnableDontAllow.
        /// </summary>
        public bool CanEnableDontAllow
        {
            get => canEnableDontAllow;

            set
            {
                canEnableDontAllow = value;
                NotifyOfPropertyChange(() => CanEnableDontAllow);
            }
        }

        /// <summary>
        /// Get and set CanEnableExternalUserSharingOnly.
        /// </summary>
        public bool CanEnableExternalUserSharingOnly
        {
            get => canEnableExternalUserSharingOnly;

            set
            {
                canEnableExternalUserSharingOnly = value;
                NotifyOfPropertyChange(() => CanEnableExternalUserSharingOnly);
            }
        }

        /// <summary>
        /// Get and set CanExternalUserAndGuestSharing.
        /// </summary>
        public bool CanExternalUserAndGuestSharing
        {
            get => canExternalUserAndGuestSharing;

            set
            {
                canExternalUserAndGuestSharing = value;
                NotifyOfPropertyChange(() => CanExternalUserAndGuestSharing);
            }
        }

        /// <summary>
        /// Get and set CanExistingExternalUserSharingOnly.
        /// </summary>
        public bool CanExistingExternalUserSharingOnly
        {
            get => canExistingExternalUserSharingOnly;

            set
            {
                canExistingExternalUserSharingOnly = value;
                NotifyOfPropertyChange(() => CanExistingExternalUserSharingOnly);
            }
        }

        /// <summary>
        /// Get and set SharingCapabilities.
        /// </summary>
        public SharingCapabilities SharingCapabilities
        {
            get => sharingCapabilities;

            set
            {
                // The field must be assigned before EnableAndDisableBtns runs, because
                // GetLinkTypeByCapabilities reads the field and not the argument.
                sharingCapabilities = value;
                EnableAndDisableBtns(value);
                NotifyOfPropertyChange(() => SharingCapabilities);
            }
        }

        /// <summary>
        /// Get and set SharingLinkType.
        /// </summary>
        public SharingLinkType SharingLinkType
        {
            get => sharingLinkType;

            set
            {
                sharingLinkType = value;
                NotifyOfPropertyChange(() => SharingLinkType);
            }
        }

        /// <summary>
        /// Get and set SharingPermissionType.
        /// </summary>
        public SharingPermissionType SharingPermissionType
        {
            get => sharingPermissionType;

            set
            {
                sharingPermissionType = value;
                NotifyOfPropertyChange(() => SharingPermissionType);
            }
        }

        /// <summary>
        /// Get and set IsLimitExternalSharingChecked.
        /// </summary>
        public bool IsLimitExternalSharingChecked
        {
            get => isLimitExternalSharingChecked;

            set
            {
                isLimitExternalSharingChecked = value;
                // Reacts only when the box is checked in multi-level mode; unchecking, or
                // single-level mode, just stores the flag. With no tenant restriction, the site
                // lists stay editable and the allow list is preselected. Otherwise editing is
                // locked and the tenant's mode and list are mirrored into SelectedIndex and
                // Domain.
                if (IsMultiLevel & value && _tenantSharingSettings != null)
                {
                    if (_tenantSharingSettings.SharingDomainRestrictionMode == SharingDomainRestrictionModes.None)
                    {
                        CanEnableAllowOrBlockedDomains = true;
                        // The SelectedIndex setter also reloads DomainText from the first site's
                        // allow list.
                        SelectedIndex = 1;
                    }
                    else
                    {
                        CanEnableAllowOrBlockedDomains = false;
                        if (_tenantSharingSettings.SharingDomainRestrictionMode == SharingDomainRestrictionModes.AllowList)
                        {
                            SelectedIndex = 1;
                            Domain = _tenantSharingSettings.SharingAllowedDomainList;
                        }

                        if (_tenantSharingSettings.SharingDomainRestrictionMode == SharingDomainRestrictionModes.BlockList)
                        {
                            SelectedIndex = 0;
                            Domain = _tenantSharingSettings.SharingBlockedDomainList;
                        }
                    }
                }

                NotifyOfPropertyChange(() => IsLimitExternalSharingChecked);
            }
        }

        /// <summary>
        /// Get and set Domain.
        /// </summary>
        public string Domain
        {
            get => domain;

            set
            {
                domain = value;
                NotifyOfPropertyChange(() => Domain);
            }
        }

        /// <summary>
        /// Get and set DomainText.
        /// </summary>
        public string DomainText
        {
            get => domainText;

            set
            {
                domainText = value;
                NotifyOfPropertyChange(() => DomainText);
            }
        }

        /// <summary>
        /// Get and set CanEnableAllowOrBlockedDomains.
        /// </summary>
        public bool CanEnableAllowOrBlockedDomains
        {
            get => canEnableAllowOrBlockedDomains;

            set
            {
                canEnableAllowOrBlockedDomains = value;
                NotifyOfPropertyChange(() => CanEnableAllowOrBlockedDomains);
            }
        }

        /// <summary>
        /// Get and set IsSharingLinkTypeChecked.
        /// </summary>
        public bool IsSharingLinkTypeChecked
        {
            get => isSharingLinkTypeChecked;

            set
            {
                isSharingLinkTypeChecked = value;
                // Recomputes SharingLinkType: checking forces Direct, and unchecking falls back to
                // a site or capability default.
                EnableAndDisableLinkTypeRadioBtn(value);
                NotifyOfPropertyChange(() => IsSharingLinkTypeChecked);
            }
        }

        /// <summary>
        /// Get and set IsSharingPermissionTypeChecked.
        /// </summary>
        public bool IsSharingPermissionTypeChecked
        {
            get => isSharingPermissionTypeChecked;

            set
            {
                isSharingPermissionTypeChecked = value;
                // Recomputes SharingPermissionType: checking forces View, and unchecking picks
                // Edit or the site's default.
                EnableAndDisablePermRadioBtn(value);
                NotifyOfPropertyChange(() => IsSharingPermissionTypeChecked);
            }
        }

        /// <summary>
        /// Get and set CanEnableAnonymousAccess.
        /// </summary>
        public bool CanEnableAnonymousAccess
        {
            get => canEnableAnonymousAccess;

            set
            {
                canEnableAnonymousAccess = value;
                NotifyOfPropertyChange(() => CanEnableAnonymousAccess);
            }
        }

        /// <summary>
        /// Get and set LinkTypeText.
        /// </summary>
        public string LinkTypeText
        {
            get => linkTypeText;

            set
            {
                linkTypeText = value;
                NotifyOfPropertyChange(() => LinkTypeText);
            }
        }

        /// <summary>
        /// Get and set LinkPermissionText.
        /// </summary>
        public string LinkPermissionText
        {
            get => linkPermissionText;

            set
            {
                linkPermissionText = value;
                NotifyOfPropertyChange(() => LinkPermissionText);
            }
        }

        /// <summary>
        /// Get and set IsMultiLevel.
        /// </summary>
        public bool IsMultiLevel
        {
            get => isMultiLevel;

            set
            {
                isMultiLevel = value;
                // Member sharing is offered only for a single site, and FetchStatus can still hide
                // it when the site returns no value.
                ShowMemberSharingSettings = !value;
                NotifyOfPropertyChange(() => IsMultiLevel);
            }
        }

        /// <summary>
        /// Get and set ShowMemberSharingSettings.
        /// </summary>
        public bool ShowMemberSharingSettings
        {
            get => showMembersharingSettings;

            set
            {
                showMembersharingSettings = value;
                NotifyOfPropertyChange(() => ShowMemberSharingSettings);
            }
        }

        /// <summary>
        /// Get and set SharingCapabilityErrorMsg.
        /// </summary>
        public string SharingCapabilityErrorMsg
        {
            get => sharingCapabilityErrorMsg;

            set
            {
                sharingCapabilityErrorMsg = value;
                NotifyOfPropertyChange(() => SharingCapabilityErrorMsg);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharingSettingsDialogViewModel"/> class.
        /// </summary>
        /// <param name="migrationBaseFactory">Migration base factory.</param>
        /// <param name="eventAggregator">Event aggregator.</param>
        /// <param name="connection">Connection.</param>
        /// <param name="siteCollectionSettingsInfos">Site collection settings infos.</param>
        /// <param name="tenantSharingSettings">Tenant sharing settings.</param>
        public SharingSettingsDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Connection connection, List<SiteCollSharingSettings> siteCollectionSettingsInfos, TenantSharingSettings tenantSharingSettings) : base(eventAggregator, migrationBaseFactory)
        {
            PopupTitle = "Sharing Settings";
            _connection = connection;
            _siteCollectionSettingsInfos = siteCollectionSettingsInfos;
            // Null when the list is empty. Single-level use needs at least one entry, since the
            // fetch and PrepareSettings dereference this object.
            _siteCollSharingSettings = siteCollectionSettingsInfos.FirstOrDefault();
            // Count is read directly, so the list must not be null. A single entry means
            // single-level mode.
            IsMultiLevel = siteCollectionSettingsInfos.Count > 1;
            _tenantSharingSettings = tenantSharingSettings;
            // Example: a tenant at ExternalUserSharingOnly gets the anonymous-links message, while
            // Disabled or ExternalUserAndGuestSharing leave the message null.
            SharingCapabilityErrorMsg = null;
            if (_tenantSharingSettings.SharingCapability == SharingCapabilities.ExistingExternalUserSharingOnly)
            {
                SharingCapabilityErrorMsg = "Anonymous access links and inviting new external users aren't allowed in your organization";
            }
            else if (_tenantSharingSettings.SharingCapability == SharingCapabilities.ExternalUserSharingOnly)
            {
                SharingCapabilityErrorMsg = "Anonymous access links aren't allowed in your organization";
            }
        }

        /// <summary>
        /// Fetches the sharing settings of the current site collection and prepares the dialog.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task FetchCurrentSiteCollSettingsInfoAsync()
        {
            try
            {
                // IsBusy is reset in the finally block on both success and failure.
                IsBusy = true;
                InitializeCancellationToken();
                // Multi-level mode makes no service calls and relies on the tenant settings given
                // to the constructor.
                if (!IsMultiLevel)
                {
                    using (var securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                    {
                        // Replaces the object taken from the list, so later edits and the save
                        // work on this fresh copy.
                        _siteCollSharingSettings = await securityManager
                                .GetSiteSharingProperties(_connection, _siteCollSharingSettings.SiteCollection.SiteUrl);
                        // Runs after the reload so that it queries the same site URL.
                        await FetchStatus();
                    }
                }

                // Runs in both modes, after any fetch, because it reads _siteCollSharingSettings.
                PrepareSettings();
            }
            catch (Exception ex)
            {
                // Any failure while loading is logged, shown to the user, and closes the dialog.
                MigrationConfig.Logger.LogException(ex, string.Empty);
                NotifyError(ex, string.Empty, "Error!");
                Close();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fills the bound properties from the tenant and site settings.
        /// EnableOrDisableSharingCapabilities runs first, so the capability options are limited
        /// before a capability is selected.
        /// </summary>
        private void PrepareSettings()
        {
            EnableOrDisableSharingCapabilities();
            if (IsMultiLevel)
            {
                // Multi-level start: tenant capability, Direct links, View permission and no
                // domain limit. SharingCapabilities is set while IsSharingLinkTypeChecked is still
                // false, so EnableAndDisableBtns first picks a capability-based link type, which
                // the next line replaces with Direct.
                SharingCapabilities = _tenantSharingSettings.SharingCapability;
                IsSharingLinkTypeChecked = true;
                IsSharingPermissionTypeChecked = true;
                IsLimitExternalSharingChecked = false;
            }
            else
            {
                // The site's own restriction turns on the domain limit and selects the matching
                // list. The SelectedIndex setter already fills DomainText, and the explicit
                // assignment writes the same value.
                if (_siteCollSharingSettings.SharingDomainRestrictionMode == SharingDomainRestrictionModes.AllowList)
                {
                    IsLimitExternalSharingChecked = true;
                    SelectedIndex = 1;
                    DomainText = _siteCollSharingSettings.SharingAllowedDomainList;
                }

                if (_siteCollSharingSettings.SharingDomainRestrictionMode == SharingDomainRestrictionModes.BlockList)
                {
                    IsLimitExternalSharingChecked = true;
                    SelectedIndex = 0;
                    DomainText = _siteCollSharingSettings.SharingBlockedDomainList;
                }

                // A tenant-level restriction locks domain editing and shows the tenant list in
                // Domain. Only AllowList forces the allow-list selection, which also reloads
                // DomainText from the site's allow list.
                if (_tenantSharingSettings.SharingDomainRestrictionMode == SharingDomainRestrictionModes.AllowList)
                {
                    SelectedIndex = 1;
                    Domain = _tenantSharingSettings.SharingAllowedDomainList;
                    CanEnableAllowOrBlockedDomains = false;
                }
                else if (_tenantSharingSettings.SharingDomainRestrictionMode == SharingDomainRestrictionModes.BlockList)
                {
                    Domain = _tenantSharingSettings.SharingBlockedDomainList;
                    CanEnableAllowOrBlockedDomains = false;
                }
                else
                {
                    CanEnableAllowOrBlockedDomains = true;
                }

                // The checkbox states come from the site defaults: a Direct link default checks
                // the link-type box, and a View permission default checks the permission box.
                SharingCapabilities = _siteCollSharingSettings.SharingCapability;
                IsSharingLinkTypeChecked = _siteCollSharingSettings.DefaultSharingLinkType == SharingLinkType.Direct;
                IsSharingPermissionTypeChecked = _siteCollSharingSettings.DefaultLinkPermission == SharingPermissionType.View;
            }

            // Overwrites any LinkTypeText set by EnableAndDisableBtns during the capability
            // assignment above, so the tenant defaults are shown as text.
            LinkTypeText = _tenantSharingSettings.DefaultSharingLinkType.ToString();
            LinkPermissionText = _tenantSharingSettings.DefaultLinkPermission.ToString();
        }

        /// <summary>
        /// Turns off capability options broader than the tenant allows, and any other tenant
        /// capability leaves the flags as they are. CanEnableAnonymousAccess set here is recomputed
        /// whenever SharingCapabilities is assigned.
        /// </summary>
        private void EnableOrDisableSharingCapabilities()
        {
            // Disabled turns off all three external options. ExistingExternalUserSharingOnly keeps
            // only that option. ExternalUserSharingOnly keeps existing-user and external-user
            // sharing.
            if (_tenantSharingSettings.SharingCapability == SharingCapabilities.Disabled)
            {
                CanExistingExternalUserSharingOnly = false;
                CanEnableExternalUserSharingOnly = false;
                CanExternalUserAndGuestSharing = false;
            }
            else if (_tenantSharingSettings.SharingCapability == SharingCapabilities.ExistingExternalUserSharingOnly)
            {
                // The chained assignment sets both flags to false.
                CanEnableAnonymousAccess = CanEnableExternalUserSharingOnly = false;
                CanExternalUserAndGuestSharing = false;
            }
            else if (_tenantSharingSettings.SharingCapability == SharingCapabilities.ExternalUserSharingOnly)
            {
                CanEnableAnonymousAccess = false;
                CanExternalUserAndGuestSharing = false;
            }
        }

        /// <summary>
        /// Called from the SharingCapabilities setter. When the link-type box is unchecked, the
        /// link type is derived again so it fits the new capability; when the box is checked, the
        /// Direct link type stays.
        /// </summary>
        private void EnableAndDisableBtns(SharingCapabilities sharingCapabilities)
        {
            if (!IsSharingLinkTypeChecked)
            {
                if (IsMultiLevel)
                {
                    SharingLinkType = GetLinkTypeByCapabilities();
                }
                else
                {
                    // Single-level mode keeps a non-Direct site default, so Internal stays
                    // Internal. Only a Direct default is replaced by the capability-based type.
                    SharingLinkType = _siteCollSharingSettings.DefaultSharingLinkType != SharingLinkType.Direct ? _siteCollSharingSettings.DefaultSharingLinkType : GetLinkTypeByCapabilities();
                }
            }

            // A tenant default of anonymous links is shown as the type the current capability
            // allows, for example Internal under ExternalUserSharingOnly.
            if (_tenantSharingSettings.DefaultSharingLinkType == SharingLinkType.AnonymousAccess)
            {
                LinkTypeText = GetLinkTypeByCapabilities().ToString();
            }

            // Anonymous links are offered only for ExternalUserAndGuestSharing.
            CanEnableAnonymousAccess = sharingCapabilities == SharingCapabilities.ExternalUserAndGuestSharing;
        }

        /// <summary>
        /// Checked means View. Unchecked means Edit in multi-level mode; in single-level mode it
        /// means the site's default, or Edit when that default is View.
        /// </summary>
        private void EnableAndDisablePermRadioBtn(bool isChecked)
        {
            if (IsMultiLevel)
            {
                SharingPermissionType = isChecked ? SharingPermissionType.View : SharingPermissionType.Edit;
            }
            else
                SharingPermissionType = isChecked ? SharingPermissionType.View : (_siteCollSharingSettings.DefaultLinkPermission == SharingPermissionType.View ? SharingPermissionType.Edit : _siteCollSharingSettings.DefaultLinkPermission);
        }

        /// <summary>
        /// Checked means Direct. Unchecked means the capability-based type in multi-level mode; in
        /// single-level mode it means the site's default, or the capability-based type when that
        /// default is Direct.
        /// </summary>
        private void EnableAndDisableLinkTypeRadioBtn(bool isChecked)
        {
            if (IsMultiLevel)
            {
                SharingLinkType = isChecked ? SharingLinkType.Direct : GetLinkTypeByCapabilities();
            }
            else
                SharingLinkType = isChecked ? SharingLinkType.Direct : (_siteCollSharingSettings.DefaultSharingLinkType == SharingLinkType.Direct ? GetLinkTypeByCapabilities() : _siteCollSharingSettings.DefaultSharingLinkType);
        }

        /// <summary>
        /// Reads the field: Disabled, ExistingExternalUserSharingOnly and ExternalUserSharingOnly
        /// give Internal, and any other capability, such as ExternalUserAndGuestSharing, gives
        /// AnonymousAccess.
        /// </summary>
        private SharingLinkType GetLinkTypeByCapabilities()
        {
            return sharingCapabilities == SharingCapabilities.Disabled || sharingCapabilities == SharingCapabilities.ExistingExternalUserSharingOnly || sharingCapabilities == SharingCapabilities.ExternalUserSharingOnly ? SharingLinkType.Internal : SharingLinkType.AnonymousAccess;
        }

        /// <summary>
        /// Loads DomainText from the current site object, which in multi-level mode is the first
        /// list entry. Index 0 reads the blocked list, and any other index reads the allowed list.
        /// </summary>
        private void SetDomainText(int selectedIndex)
        {
            if (_siteCollectionSettingsInfos != null)
                DomainText = selectedIndex == 0 ? _siteCollSharingSettings.SharingBlockedDomainList : _siteCollSharingSettings.SharingAllowedDomainList;
        }

        /// <summary>
        /// Save sharing settings associated with site.
        /// </summary>
        public async void SaveShareSettingsAsync()
        {
            try
            {
                // The method is async void, so callers cannot await it, and every outcome is
                // reported through notifications inside it.
                IsLoading = true;
                InitializeCancellationToken();

                if (!IsMultiLevel)
                {
                    // The fetch replaced the object reference, so the fetched object goes back
                    // into slot 0 to be the one sent.
                    _siteCollectionSettingsInfos[0] = _siteCollSharingSettings;
                }

                // Every entry receives identical values, so a multi-level save replaces each
                // site's own settings with the dialog's values.
                foreach (var siteCollSharingSetting in _siteCollectionSettingsInfos)
                {
                    siteCollSharingSetting.SharingCapability = SharingCapabilities;
                    siteCollSharingSetting.DefaultSharingLinkType = SharingLinkType;
                    siteCollSharingSetting.DefaultLinkPermission = SharingPermissionType;
                    // Example: with the limit checked and index 0, the mode becomes BlockList and
                    // DomainText goes to the blocked list, while the allowed list on the object
                    // stays as it was. The if/else below assigns the same mode again.
                    siteCollSharingSetting.SharingDomainRestrictionMode = IsLimitExternalSharingChecked ? (SelectedIndex == 0 ? SharingDomainRestrictionModes.BlockList : SharingDomainRestrictionModes.AllowList) : SharingDomainRestrictionModes.None;
                    if (IsLimitExternalSharingChecked)
                    {
                        if (SelectedIndex == 0)
                        {
                            siteCollSharingSetting.SharingDomainRestrictionMode = SharingDomainRestrictionModes.BlockList;
                            siteCollSharingSetting.SharingBlockedDomainList = DomainText;
                        }
                        else
                        {
                            siteCollSharingSetting.SharingDomainRestrictionMode = SharingDomainRestrictionModes.AllowList;
                            siteCollSharingSetting.SharingAllowedDomainList = DomainText;
                        }
                    }
                    else
                    {
                        siteCollSharingSetting.SharingDomainRestrictionMode = SharingDomainRestrictionModes.None;
                    }

                    // Copied onto every entry. ShowMemberSharingSettings, which is false in
                    // multi-level mode, is passed along with the update below.
                    siteCollSharingSetting.MembersCanShare = CanAllowedSharing;
                }

                using (var securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    // The report is created before the update call, and the finally block updates
                    // it whatever the outcome.
                    await CreateReport(SecurityActionType.SharingPropertiesUpdate, SecuritySessionType.UpdateSharingSettings);
                    var isSuccess = await securityManager
                        .UpdateSiteCollsSharingSettings(_connection, _siteCollectionSettingsInfos, ShowMemberSharingSettings);
                    // Only success calls Proceed. A false result shows an error notification that
                    // carries the report.
                    if (isSuccess)
                    {
                        NotifySuccess(SMNotificationMessages.SuccessUpdateSharingSettings, "Sharing Settings", new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                        Proceed(null, null);
                    }
                    else
                    {
                        NotifyError(null, SMNotificationMessages.ErrorUpdateSharingSettings, "Sharing Settings", new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation is logged as well as shown, while other exceptions are only shown
                // to the user.
                OperationCancelled();
                NotifyOperationCancelledMsg(PopupTitle, new OpenSMReportsMessage() { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
                MigrationConfig.Logger.LogException(ex, string.Empty);
            }
            catch (Exception ex)
            {
                NotifyError(ex, string.Empty, PopupTitle);
            }
            finally
            {
                // Runs after success, failure or cancellation.
                await UpdateReport();
                ShowNotification();
                OperationCompleted();
            }
        }

        /// <summary>
        /// Asks the service whether members can share on the current site. A null answer hides the
        /// member-sharing option and leaves sharing off; true shows it checked and false shows it
        /// unchecked.
        /// </summary>
        private async Task FetchStatus()
        {
            using (var securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
            {
                var result = await securityManager
                            .HasMembersCanShare(_connection, _siteCollSharingSettings.SiteCollection.SiteUrl);
                ShowMemberSharingSettings = result.HasValue;
                CanAllowedSharing = result.HasValue && result.Value;
            }
        }
    }
}
