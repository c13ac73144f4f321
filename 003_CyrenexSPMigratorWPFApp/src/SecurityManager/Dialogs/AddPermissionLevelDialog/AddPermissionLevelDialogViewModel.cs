/*
 * Gathers a name, a description and ticked base permissions, then creates a permission level of
 * that shape on each distinct site URL in UserActionsDataGrid. FetchPermissionLevels has to run
 * first, because it fills the site grid and the three permission lists that Chosen reads.
 * CreatePermissionLevel validates the form, opens a report through the base class, calls the
 * security manager once per site, and passes the levels it made to Proceed. A failure on one site
 * is reported but does not stop the other sites.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Contracts.SecurityManager;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.ToastNotfications;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.AddPermissionLevelDialog
{
    /// <summary>
    /// Makes a new permission level (a name, a description and the base permissions it is made of,
    /// shown as SharePoint groups them: list, site, personal) on the chosen sites. It ends with the
    /// levels made, so its opener can choose them at once.
    /// </summary>
    public class AddPermissionLevelDialogViewModel : SecurityManagerDialogBase
    {
        private readonly Connection _connection;
        private readonly List<ResourceNode> _selectedNodes;
        private readonly List<ResourceNode> _unselectedNodes;
        private readonly List<SMPermissionLevel> _existingLevels;
        private readonly bool _includeUnselectedSites;
        private List<SMResource> _smResources;
        private string name, description;
        private bool showNameError, showPermissionError;

        /// <param name="existingLevels">The sites' levels now: a new level may not take one of their names.</param>
        /// <param name="isListLevel">The chosen nodes are lists: the level is made on their sites.</param>
        /// <param name="includeUnselectedSites">The level is made on the sites not chosen (unselectedNodes) as well.</param>
        public AddPermissionLevelDialogViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, List<ResourceNode> selectedNodes,
            Connection connection, List<SMPermissionLevel> existingLevels, bool isListLevel, bool includeUnselectedSites, List<ResourceNode> unselectedNodes)
            : base(eventAggregator, migrationBaseFactory)
        {
            _connection = connection;
            // Null lists become empty lists, so the later Concat and Any calls need no null
            // checks.
            _selectedNodes = selectedNodes ?? new List<ResourceNode>();
            _unselectedNodes = unselectedNodes ?? new List<ResourceNode>();
            _existingLevels = existingLevels ?? new List<SMPermissionLevel>();
            _includeUnselectedSites = includeUnselectedSites;
            IsListLevel = isListLevel;
            PopupTitle = "Add Permission Level";
            FetchResolutionsAndSetPopupMeasuremnets();
        }

        public bool IsListLevel { get; }

        public string Name { get => name; set { name = value; NotifyOfPropertyChange(() => Name); } }
        public string Description { get => description; set { description = value; NotifyOfPropertyChange(() => Description); } }
        public bool ShowNameError { get => showNameError; set { showNameError = value; NotifyOfPropertyChange(() => ShowNameError); } }
        public bool ShowPermissionError { get => showPermissionError; set { showPermissionError = value; NotifyOfPropertyChange(() => ShowPermissionError); } }

        /// <summary>The sites the level is made on (name and site collection).</summary>
        public BindableCollection<Resource> UserActionsDataGrid { get; } = new BindableCollection<Resource>();

        public BindableCollection<BasePermissionInfo> ListPermissions { get; } = new BindableCollection<BasePermissionInfo>();
        public BindableCollection<BasePermissionInfo> SitePermissions { get; } = new BindableCollection<BasePermissionInfo>();
        public BindableCollection<BasePermissionInfo> PersonalPermissions { get; } = new BindableCollection<BasePermissionInfo>();

        /// <summary>
        /// Loads the base permissions to choose from and the sites the level goes to: the
        /// resources when given (smResources), else the chosen nodes (and the others when asked),
        /// else siteUrl.
        /// </summary>
        public async Task FetchPermissionLevels(string siteUrl, List<SMResource> smResources)
        {
            _smResources = smResources;
            UserActionsDataGrid.Clear();
            // Resources take precedence over nodes: each row's SiteUrl falls back to the
            // resource's Url when its own SiteUrl is empty.
            if (smResources != null && smResources.Count > 0)
                UserActionsDataGrid.AddRange(smResources.Select(r => new Resource { Name = r.Title, SiteUrl = string.IsNullOrEmpty(r.SiteUrl) ? r.Url : r.SiteUrl, SiteCollectionUrl = r.SiteCollectionUrl }));
            else
            {
                // With includeUnselectedSites, the chosen nodes come first, followed by the rest,
                // and duplicates are kept here. CreatePermissionLevel removes them later by URL.
                var nodes = _includeUnselectedSites ? _selectedNodes.Concat(_unselectedNodes) : _selectedNodes;
                UserActionsDataGrid.AddRange(nodes.Where(n => n?.Resource != null).Select(n => n.Resource));
                // siteUrl is used only when neither resources nor nodes gave a single row.
                if (UserActionsDataGrid.Count == 0 && !string.IsNullOrEmpty(siteUrl))
                    UserActionsDataGrid.Add(new Resource { Name = siteUrl, SiteUrl = siteUrl, SiteCollectionUrl = siteUrl });
            }
            try
            {
                List<SKModels.SharePoint.SKBasePermissionInfo> permissions;
                using (var securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                    permissions = await securityManager.GetBasePermissions();
                // The lists are cleared only after the read succeeds, so a failed read leaves the
                // earlier rows in place.
                ListPermissions.Clear();
                SitePermissions.Clear();
                PersonalPermissions.Clear();
                foreach (var permission in permissions)
                {
                    var row = new BasePermissionInfo { Permission = permission };
                    // The category check is exact and case-sensitive: "List" and "Personal" get
                    // their own lists, and every other value, null included, goes to the site
                    // list.
                    if (permission.Category == "List")
                        ListPermissions.Add(row);
                    else if (permission.Category == "Personal")
                        PersonalPermissions.Add(row);
                    else
                        SitePermissions.Add(row);
                }
            }
            catch (Exception ex)
            {
                NotifyError(ex, "Unable to read the base permissions.", PopupTitle);
                ShowNotification();
            }
        }

        private List<SKModels.SharePoint.SKBasePermissionInfo> Chosen()
        {
            // Only ticked rows count, taken in list, site, then personal order. An empty result
            // raises the permission error.
            return ListPermissions.Concat(SitePermissions).Concat(PersonalPermissions).Where(p => p.IsSelected).Select(p => p.Permission).ToList();
        }

        /// <summary>
        /// Makes the level on each site (each once); a name the sites already have is refused.
        /// Ends with the levels made.
        /// </summary>
        public async void CreatePermissionLevel()
        {
            var validation = new AddPermissionValidator().Validate(this);
            // The name is refused when the validator fails or when the trimmed name equals an
            // existing level's name ignoring case. For example, with an existing "Read", typing "
            // read " trims to "read", matches, and shows the name error.
            ShowNameError = !validation.IsValid || _existingLevels.Any(l => string.Equals(l.Name, Name?.Trim(), StringComparison.OrdinalIgnoreCase));
            var permissions = Chosen();
            // Both errors are set before the return, so the user sees both at once.
            ShowPermissionError = permissions.Count == 0;
            if (ShowNameError || ShowPermissionError)
                return;
            var created = new List<SMPermissionLevel>();
            bool success = true;
            try
            {
                IsBusy = true;
                InitializeCancellationToken();
                // The report is opened before any site call; the finally block always updates it.
                await CreateReport(SecurityActionType.AddPermissionLevel, SecuritySessionType.CustomizePermissions);
                using (var securityManager = MigrationBaseFactory.GetInstance<ISecurityManager>())
                {
                    // Empty URLs are skipped, and URLs that differ only in case give one call.
                    // Three rows holding two such URLs plus one other make two calls.
                    foreach (var siteUrl in UserActionsDataGrid.Select(r => r.SiteUrl).Where(u => !string.IsNullOrEmpty(u)).Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        // Cancellation is checked before each site, so levels already made stay in
                        // created and still reach Proceed.
                        MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                        try
                        {
                            created.Add(await securityManager.AddPermissionLevel(_connection, siteUrl, new SMPermissionLevel { Name = Name.Trim(), Description = Description }, permissions));
                        }
                        catch (SMException ex)
                        {
                            // Only SMException is handled per site so the loop can go on. Any
                            // other exception leaves the loop through the outer catch.
                            NotifyError(ex, ex.Message, PopupTitle);
                            success = false;
                        }
                    }
                }
                // The success toast needs every site to succeed. A partial failure shows only the
                // per-site errors.
                if (success)
                    NotifySuccess($"The permission level '{Name}' was added.", PopupTitle, new OpenSMReportsMessage { SecuritySessionReport = MigrationConfig.SecurityMangerReport });
            }
            catch (OperationCanceledException)
            {
                NotifyOperationCancelledMsg(PopupTitle);
            }
            catch (Exception ex)
            {
                NotifyError(ex, $"Unable to add the permission level '{Name}'.", PopupTitle);
            }
            finally
            {
                // This runs on success, cancel and error alike, so the busy state always clears
                // and the report is always closed.
                await UpdateReport();
                ShowNotification();
                OperationCompleted();
            }
            // Proceed runs after the finally block with whatever was made, even when some sites
            // failed or the run was cancelled.
            if (created.Count > 0)
                Proceed(created);
        }
    }
}
