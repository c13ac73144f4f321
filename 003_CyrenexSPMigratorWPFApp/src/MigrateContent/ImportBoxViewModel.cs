/*
 * Drives a Box-to-SharePoint import screen. The user signs into Box in an embedded WebView2
 * browser through the OAuth authorization-code flow. A Box explorer and a SharePoint site, list
 * and folder explorer are then shown side by side, and copy, reconcile or inventory jobs run
 * between them. LoadSourceExplorer builds the authorize URL with a random state, and the
 * navigation handlers check that state on the redirect, exchange the code for a token and create
 * the Box explorer. A job flattens the selected Box items into SKCloudItemInfo records and hands
 * them to an importer, post-migrator or inventory builder, while a listener task drains
 * transferred items until the producer side is marked finished. MigrationConfig is shared with the
 * Box service, dialogs and migrators, so its fields are set before each job starts.
 */
using Autofac;
using Caliburn.Micro;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Cloud;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Cloud.Box;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.BoxExplorer;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs.PermissionLevelMappingsDialog;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.PreMigration;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.PostMigration;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.SecurityManager;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Subscribed in the constructor, so every published message of these types reaches the
    /// matching Handle method; each handler first compares the message's ViewModelId with this
    /// screen's, so several open import tabs do not react to each other's messages.
    /// </summary>
    public class ImportBoxViewModel : MigrationBaseScreen, IHandle<CloseDialogMessage>,
        IHandle<FetchListItemsMessage>, IHandle<SwitchToResourceExplorerMessage>, IHandle<BrowserVisibilityMessage>,
        IHandle<StartPostCheckMigrationMessage>

    {
        /// <summary>
        /// Box-side explorer; created only after a successful token exchange, set to null when an
        /// existing session is signed out in LoadSourceExplorer and when resources are released.
        /// </summary>
        private BoxExplorerViewModel sourceExplorer;
        private ResourceExplorerViewModel targetExplorer;
        /// <summary>
        /// Items pane of the chosen SharePoint list; it exists between a FetchListItemsMessage and
        /// a SwitchToResourceExplorerMessage, and its FolderUrl is the destination folder of a copy
        /// or reconcile job.
        /// </summary>
        private ListItemExplorerViewModel targetItemsExplorer;
        private Visibility targetExplorerVisibility;
        private Connection targetConnection;
        private Uri sourceUrl;
        private List<SKCloudItemInfo> itemsHierarchy;
        private Visibility webBrowserVisibility;
        /// <summary>
        /// Backing field of IBExplorerVisibility, which becomes Visible once the redirect with the
        /// authorization code has been reached.
        /// </summary>
        private Visibility dbExplorerVisibility;
        private bool isFetchingData;
        private bool isMigrtaionInProgress;
        private IBoxService _boxService;
        private bool hasErrors;
        private string errorMsg;
        private Visibility homeScreenVisibility;
        private bool isAdminOrCoAdmin;
        /// <summary>
        /// Built each time the template dialog opens; GetSavedPermissionLevelMappings reads its
        /// target connection when no permission mapping is saved yet.
        /// </summary>
        private ContentMigrationInputPackage _contentMigrationInputPackage;
        /// <summary>
        /// Random OAuth state issued by LoadSourceExplorer; a redirect is accepted only when its
        /// state query value equals this exactly.
        /// </summary>
        private string authState;

        /// <summary>
        /// Replacing the explorer re-raises the three guards that read it; changes inside the
        /// explorer are forwarded separately by SourceExplorerEventReciever.
        /// </summary>
        public BoxExplorerViewModel SourceExplorer
        {
            get => sourceExplorer;
            set
            {
                sourceExplorer = value;
                NotifyOfPropertyChange(() => SourceExplorer);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
                NotifyOfPropertyChange(() => CanStartInventory);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
            }
        }

        public ResourceExplorerViewModel TargetExplorer
        {
            get => targetExplorer;
            set
            {
                targetExplorer = value;
                NotifyOfPropertyChange(() => TargetExplorer);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
                NotifyOfPropertyChange(() => CanShowTemplateMenu);
            }
        }

        public ListItemExplorerViewModel TargetItemsExplorer
        {
            get => targetItemsExplorer;
            set
            {
                targetItemsExplorer = value;
                NotifyOfPropertyChange(() => TargetItemsExplorer);
            }
        }

        /// <summary>
        /// Collapsed means the list items pane is showing instead of the site explorer, which
        /// CanShowPropertyTemplateDialog requires.
        /// </summary>
        public Visibility TargetExplorerVisibility
        {
            get => targetExplorerVisibility;
            set
            {
                targetExplorerVisibility = value;
                NotifyOfPropertyChange(() => TargetExplorerVisibility);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
            }
        }

        /// <summary>
        /// Null and IsNew connections are ignored, so the previous target stays in place; each
        /// accepted connection gets a new ResourceExplorerViewModel rooted at its SiteUrl, and the
        /// tab title is refreshed.
        /// </summary>
        public Connection TargetConnection
        {
            get => targetConnection;
            set
            {
                if (value != null && !value.IsNew)
                {
                    targetConnection = value;
                    TargetExplorer = new ResourceExplorerViewModel(MigrationBaseFactory, x => ResourceExplorerBase.LoadChildren(x, targetConnection, true), targetConnection.SiteUrl,
                        EventAggregator, targetConnection, ResourceExplorerType.Default, ExplorerPosition.Left, ViewModelId);
                    NotifyOfPropertyChange(() => DisplayName);
                    NotifyOfPropertyChange(() => CanShowTemplateMenu);
                }
            }
        }

        /// <summary>
        /// Set to the authorize URL by LoadSourceExplorer and to about:blank after the redirect or
        /// the first WebView2 load; equal values raise no change notification.
        /// </summary>
        public Uri SourceUrl
        {
            get => sourceUrl;
            set
            {
                if (sourceUrl != value)
                {
                    sourceUrl = value;
                    NotifyOfPropertyChange(() => SourceUrl);
                }
            }
        }

        public List<SKCloudItemInfo> ItemsHierarchy
        {
            get => itemsHierarchy;
            set
            {
                itemsHierarchy = value;
                NotifyOfPropertyChange(() => ItemsHierarchy);
            }
        }

        /// <summary>
        /// Filled concurrently by PrepareFileFolderHierarchy, then copied into ItemsHierarchy and
        /// set to null. A ConcurrentBag keeps no insertion order, so the resulting list is not in
        /// walk order.
        /// </summary>
        public ConcurrentBag<SKCloudItemInfo> ConcurrentItemsHierarchy { get; set; }

        /// <summary>
        /// Token returned by the last code exchange; it travels to the importer and the inventory
        /// builder inside CloudStorageServices.
        /// </summary>
        private CloudToken BoxToken { get; set; }

        /// <summary>
        /// Reading the title also rewrites TabToolTip, which keeps the tooltip in step with the
        /// target; with no target yet the name part is Constant.Target.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                string targetName = TargetConnection == null ? Constant.Target : TargetConnection.SiteName;
                string displayName = $"{Constant.Box} - {targetName}";
                TabToolTip = $"{SKConstant.BoxToSharePoint}\r\n{displayName}";
                return displayName;
            }
        }

        public Visibility WebBrowserVisibility
        {
            get => webBrowserVisibility;
            set
            {
                webBrowserVisibility = value;
                NotifyOfPropertyChange(() => WebBrowserVisibility);
            }
        }

        public Visibility IBExplorerVisibility
        {
            get => dbExplorerVisibility;
            set
            {
                dbExplorerVisibility = value;
                NotifyOfPropertyChange(() => IBExplorerVisibility);
            }
        }

        public bool IsFetchingData
        {
            get => isFetchingData;
            set
            {
                isFetchingData = value;
                NotifyOfPropertyChange(() => IsFetchingData);
            }
        }

        private ContentMigrationTemplateMessage _cmTemplateMessage { get; set; }

        /// <summary>
        /// Raises the guards that block the template dialog and inventory while a job runs.
        /// </summary>
        public override bool IsMigrationInProgress
        {
            get => isMigrtaionInProgress;
            set
            {
                isMigrtaionInProgress = value;
                NotifyOfPropertyChange(() => IsMigrationInProgress);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
                NotifyOfPropertyChange(() => CanStartInventory);
            }
        }

        private ImportCopyOptionsMessage _importCopyOptionsMessage { get; set; }

        public bool HasErrors
        {
            get => hasErrors;
            set
            {
                hasErrors = value;
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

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
        /// True once the redirect has been reached and the token exchange has begun; LoadCompleted
        /// copies it into IsFetchingData so the busy state stays on while the explorer loads.
        /// </summary>
        private bool _isFetchDataStarted { get; set; }

        public Visibility HomeScreenVisibility
        {
            get => homeScreenVisibility;
            set
            {
                homeScreenVisibility = value;
                NotifyOfPropertyChange(() => HomeScreenVisibility);
            }
        }

        public bool IsAdminOrCoAdmin
        {
            get => isAdminOrCoAdmin;
            set
            {
                isAdminOrCoAdmin = value;
                NotifyOfPropertyChange(() => IsAdminOrCoAdmin);
            }
        }

        /// <summary>
        /// Enabled only in resource mode (user list collapsed) with at least one Box item selected,
        /// with the list items pane open instead of the site explorer, no job running and the items
        /// pane idle.
        /// </summary>
        public bool CanShowPropertyTemplateDialog => SourceExplorer != null && SourceExplorer.UsersVisibility == Visibility.Collapsed && SourceExplorer.SelectedResourcesCount > 0 && TargetExplorerVisibility == Visibility.Collapsed && !IsMigrationInProgress && !TargetItemsExplorer.IsBusy;

        /// <summary>
        /// Inventory works in both modes: user mode needs at least one selected user, resource mode
        /// at least one selected item; either way the Box explorer must be idle and no job may be
        /// running.
        /// </summary>
        public bool CanStartInventory
        {
            get
            {
                return SourceExplorer != null &&
                       ((SourceExplorer.UsersVisibility == Visibility.Visible && SourceExplorer.SelectedUsers.Count > 0) ||
                        (SourceExplorer.UsersVisibility == Visibility.Collapsed && SourceExplorer.SelectedResourcesCount > 0)) && !SourceExplorer.IsBusy &&
                       !IsMigrationInProgress;
            }
        }

        /// <summary>
        /// Needs both explorers, the Box explorer pane shown, a signed-in Box user name and neither
        /// explorer busy.
        /// </summary>
        public bool CanShowTemplateMenu => TargetExplorer != null && SourceExplorer != null && IBExplorerVisibility == Visibility.Visible &&
                                           !string.IsNullOrEmpty(SourceExplorer.LoginUserName) && !SourceExplorer.IsBusy &&
                                           !IsMigrationInProgress && !TargetExplorer.IsBusy;

        /// <summary>
        /// Guard for WebView2Loaded, so the WebView2 environment is created only on the first load
        /// of the control.
        /// </summary>
        public bool EnusureWebView { get; set; }

        public ImportBoxViewModel(ILifetimeScope scope, IResourceExplorerBase resourceExplorerBase, IConnectionManager connectionsManager,
            ITemporaryConnectionManager temporaryConnectionManager, IMigrationHistoryManager migrationHistoryManager, IMetroDialogManager dialogManager,
            IEventAggregator eventAggregator, IBoxService boxService) :
            base(scope, connectionsManager, temporaryConnectionManager, dialogManager, migrationHistoryManager, eventAggregator, resourceExplorerBase)
        {
            // This subscription is what delivers messages to the Handle methods below.
            EventAggregator.Subscribe(this);
            _boxService = boxService;
            // MigrationConfig reports to this view model and the same instance is handed to the
            // Box service, so settings a job writes later are reachable through either.
            MigrationConfig.Notifier = this;
            _boxService.MigrationConfig = MigrationConfig;
            // Neither the browser nor the Box explorer shows until sign-in starts; the SharePoint
            // site explorer starts visible.
            WebBrowserVisibility = IBExplorerVisibility = Visibility.Collapsed;
            TargetExplorerVisibility = Visibility.Visible;
            TargetConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.Destination, eventAggregator, ViewModelId);
            TargetConnectionExplorer.ConnectionSelected += TargetConnectionSelected;
            MigrationConfig.MigrationModule = MigrationModule = MigrationModule.BoxImport;
            ConnectionBtnTxt = "Connect To Box";
            // Also called before every token revocation in RevokeAccessToken.
            CookiesHelper.NativeMethods.SuppressCookiePersistence();
        }

        public async void WebView2Loaded(object sender, EventArgs e)
        {
            try
            {
                // Without the runtime only a warning with the download link is shown, and no
                // environment is created.
                if (!RegistryHelper.IsWebViewIsInstalled(MigrationConfig.Logger))
                {
                    MigrationConfig.Logger.LogInfoMessage("Save: Webview2 not available.");
                    await DialogManager.ShowModalPopup(new ConfirmDialogViewModel("Warning",
                        "Edge runtime is not up to date or you do not have it on your system. Download and run the Edge bootstrapper, this will automatically install the latest version of Edge runtime for your system",
                        "OK", DialogButtons.Ok, 80, true, Constant.WebView2URI), this);
                }
                else
                {
                    // The environment is created once; the browser is then pointed at about:blank
                    // until LoadSourceExplorer assigns the authorize URL.
                    if (!EnusureWebView)
                    {
                        var created = await WebView2Helper.CreateAndEnsureWebView2Environment(sender as WebView2, MigrationConfig.Logger);
                        SourceUrl = new Uri("about:blank");
                        EnusureWebView = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the browser stays without a created environment and
                // EnusureWebView stays false, so the next load tries again.
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Unhooks the handlers attached during sign-in, list selection and construction, and
        /// empties the explorers' collections before the base release runs.
        /// </summary>
        protected override void ReleaseResources()
        {
            if (SourceExplorer != null)
            {
                SourceExplorer.Resources = null;
                SourceExplorer.PropertyChanged -= SourceExplorerEventReciever;
            }
            SourceExplorer = null;

            if (TargetExplorer != null)
            {
                TargetExplorer.RawResources = null;
                TargetExplorer.Resources = null;
            }
            TargetExplorer = null;

            if (TargetItemsExplorer != null)
            {
                TargetItemsExplorer.RawItems = TargetItemsExplorer.BindedItems = null;
                TargetItemsExplorer.PropertyChanged -= TargetItemsExplorer_PropertyChanged;
            }
            TargetItemsExplorer = null;

            if (TargetConnectionExplorer != null) TargetConnectionExplorer.ConnectionSelected -= TargetConnectionSelected;
            base.ReleaseResources();
        }

        protected override void ReleaseMigrationResources()
        {
            // Drops the per-job hierarchy and both dialog results, so the next job starts from its
            // dialog again.
            ItemsHierarchy = null;
            _cmTemplateMessage = null;
            _importCopyOptionsMessage = null;
            base.ReleaseMigrationResources();
        }

        private void TargetConnectionSelected(object sender, EventArgs e)
        {
            // Target changes are ignored while a job is in progress; otherwise the form digest is
            // reset and the cloned selection becomes both the config's destination and
            // TargetConnection, whose setter rebuilds TargetExplorer.
            if (MigrationStatus != MigrationStatus.InProgress && TargetConnectionExplorer.Connection != null)
            {
                ResetConnectionFormDigest();
                MigrationConfig.DestinationConnection = TargetConnection = ModelConverter.Clone(TargetConnectionExplorer.Connection);
            }
        }

        public async void ShowTemplateMenu()
        {
            if (!IsMigrationInProgress)
            {
                // The first content factory is built without connection or URL, the second for the
                // current target site; the Box service and signed-in user name are passed to the
                // dialog as well.
                MapOptionsDialogViewModel mapOptionDialog = new MapOptionsDialogViewModel(ViewModelId, EventAggregator, SPContentFactory(null, null, MigrationBaseFactory), SPContentFactory(TargetConnection, TargetExplorer.SiteUrl, MigrationBaseFactory), MigrationBaseFactory, 0, false, _boxService, SourceExplorer.LoginUserName)
                {
                    MigrationConfig = MigrationConfig
                };
                await DialogManager.ShowModalPopup(mapOptionDialog, this);
            }
        }

        private async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            try
            {
                // Insert stamps the new report with the module, this screen's ViewModelId as
                // correlation id and the turbo choice, which is false when no template result
                // exists, as in inventory; it then saves the report and remembers it as
                // CurrentMigrationSession.
                if (e.SaveMode == SaveMode.Insert)
                {
                    e.Report.Module = MigrationModule.BoxImport;
                    e.Report.CorrelationId = ViewModelId;
                    e.Report.IsTurboMode = _cmTemplateMessage != null ? _cmTemplateMessage.IsTurboEnabled : false;
                    await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                    CurrentMigrationSession = e.Report;
                }
                else
                {
                    // Updates mark the report DataLow when IsDataLow is set before writing it back
                    // under its Id.
                    if (IsDataLow) e.Report.Status = MigrationConclusion.DataLow;
                    await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
                }
            }
            catch (Exception ex)
            {
                // Report errors are logged and swallowed, so they never abort a job or the cleanup
                // in its finally block.
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        //For get loginusername while switching accounts
        private void SourceExplorerEventReciever(object sender, PropertyChangedEventArgs e)
        {
            // Any property change of the Box explorer may alter selection, busy state or login, so
            // all three guards are re-raised and the button text follows the current login name.
            NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
            NotifyOfPropertyChange(() => CanStartInventory);
            NotifyOfPropertyChange(() => CanShowTemplateMenu);
            if (SourceExplorer.LoginUserName != null) ConnectionBtnTxt = $"Connected with {SourceExplorer.LoginUserName} (click here to sign in with another account)";
        }

        private void TargetItemsExplorer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the template-dialog guard reads the items pane, so only it is re-raised.
            NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
        }

        public override void CancelIfRequested(ItemMigrationStatus status)
        {
            // An errored item is checked against the error behaviour, any other status against the
            // warning behaviour; when the chosen silent-mode behaviour is Stop, the job's token is
            // cancelled. IsCancelledByBehaviour makes this happen once, so later failing items do
            // not cancel again.
            if (((status == ItemMigrationStatus.Errored ? _cmTemplateMessage.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.Stop :
                _cmTemplateMessage.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.Stop) && !IsCancelledByBehaviour))
            {
                CancelSource.Cancel();
                IsCancelledByBehaviour = IsCancellationInProgress = true;
            }
        }

        public async void LoadSourceExplorer()
        {
            try
            {
                // Without the WebView2 runtime sign-in cannot run in the embedded browser, so only
                // the download warning appears.
                if (!RegistryHelper.IsWebViewIsInstalled(MigrationConfig.Logger))
                {
                    MigrationConfig.Logger.LogInfoMessage("Save: Webview2 not available.");
                    await DialogManager.ShowModalPopup(new ConfirmDialogViewModel("Warning",
                        "Edge runtime is not up to date or you do not have it on your system. Download and run the Edge bootstrapper, this will automatically install the latest version of Edge runtime for your system",
                        "OK", DialogButtons.Ok, 80, true, Constant.WebView2URI), this);
                }
                else
                {
                    // A user and token already present mean the button is switching accounts: the
                    // token is revoked, the home screen shown again and the explorer dropped. For
                    // admin sign-ins the method returns here with the home screen visible, so no
                    // authorize page is loaded.
                    if (_boxService.LoginUser != null && _boxService.BoxToken != null)
                    {
                        await RevokeAccessToken();
                        HomeScreenVisibility = Visibility.Visible;
                        SourceExplorer = null;
                        if (IsAdminOrCoAdmin) return;
                    }

                    // A new state is issued for every attempt, so a redirect carrying the state of
                    // an earlier attempt fails IsExpectedAuthState.
                    _isFetchDataStarted = HasErrors = false;
                    IsFetchingData = true;
                    authState = CreateAuthState();
                    // The redirect URI is escaped because it sits inside a query value; the state
                    // is plain hexadecimal, so it needs no escaping.
                    string url = $"{CloudConfig.BoxConfig.AuthBaseUrl}/oauth2/authorize?response_type=code&client_id={CloudConfig.BoxConfig.ClientId}&redirect_uri={System.Uri.EscapeDataString(CloudConfig.BoxConfig.RedirectUri.ToString())}&state={authState}";
                    var Uri = new Uri(url);
                    SourceUrl = Uri;
                    // An explorer that still exists is emptied rather than dropped.
                    if (SourceExplorer != null) SourceExplorer.Resources = new BindableCollection<BoxItem>();
                    WebBrowserVisibility = Visibility.Visible;
                    ConnectionBtnTxt = "Connect To Box";
                }
            }
            catch (Exception e)
            {
                HasErrors = true;
                ErrorMsg = e.Message;
                MigrationConfig.Logger.LogException(e, "");
            }
            finally
            {
                // Runs on every path, including the early return for admin sign-ins.
                IsFetchingData = false;
            }
        }

        private async Task RevokeAccessToken()
        {
            try
            {
                IsBusy = true;
                CookiesHelper.NativeMethods.SuppressCookiePersistence();
                // The token is sent with the client credentials as a form-style parameter string,
                // and the call runs on the thread pool while IsBusy is set.
                string requestParameter = $"client_id={CloudConfig.BoxConfig.ClientId}&client_secret={CloudConfig.BoxConfig.ClientSecret}&token={_boxService.BoxToken.AccessToken}";
                await Task.Run(() => _boxService.RevokeAccessToken(requestParameter));
            }
            catch (Exception ex)
            {
                // A failed revoke shows through ErrorMsg but does not stop LoadSourceExplorer,
                // which continues to the home screen.
                HasErrors = true;
                ErrorMsg = ex.Message;
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async void SourceNavigated(NavigationEventArgs e)
        {
            try
            {
                using (CloudHelperMethods cloudHelperMethods = new CloudHelperMethods())
                {
                    cloudHelperMethods.MigrationConfig = MigrationConfig;
                    IsFetchingData = true;
                    // Only the navigation to the redirect host carries the authorization code; any
                    // other page goes straight to the finally block.
                    if (e.Uri.Host.Equals(CloudConfig.BoxConfig.RedirectUri.Host))
                    {
                        // A missing or mismatched state ends sign-in with the same access-denied
                        // text the catch block shows.
                        if (!IsExpectedAuthState(e.Uri))
                            throw new InvalidOperationException("Access Denied, click on 'Connect to box' button to login");
                        _isFetchDataStarted = true;
                        // The browser is blanked and hidden and the explorer pane shown before the
                        // exchange starts.
                        SourceUrl = new Uri("about:blank");
                        WebBrowserVisibility = Visibility.Collapsed;
                        IBExplorerVisibility = Visibility.Visible;
                        string requestParameter =
                            $"grant_type=authorization_code&code={cloudHelperMethods.GetAuthCode(e.Uri)}&client_id={CloudConfig.BoxConfig.ClientId}&client_secret={CloudConfig.BoxConfig.ClientSecret}";
                        // CloudHelperMethods reads the code from the redirect URI, and the
                        // exchange runs on a thread pool thread.
                        BoxToken = await Task.Run(() => _boxService.InitializeAccessToken(requestParameter));
                        SourceExplorer = new BoxExplorerViewModel(_boxService, EventAggregator, ViewModelId, MigrationConfig, IsAdminOrCoAdmin)
                        {
                            AllowMultiResourceSelection = true
                        };
                        // User details are fetched before the resources, and the change handler is
                        // attached only after both have completed.
                        await SourceExplorer.GetCurrentUserDetails();
                        await SourceExplorer.InitializeResource(IsAdminOrCoAdmin);
                        SourceExplorer.PropertyChanged += SourceExplorerEventReciever;
                        ConnectionBtnTxt = $"Connected with {SourceExplorer.LoginUserName} (click here to sign in with another account)";
                    }
                }
            }
            catch (Exception ex)
            {
                HasErrors = true;
                _isFetchDataStarted = false;
                IBExplorerVisibility = Visibility.Collapsed;
                // The standard message of a missing dictionary key is replaced by the
                // access-denied text; any other message is shown as is.
                ErrorMsg = ex.Message == "The given key was not present in the dictionary." ? "Access Denied, click on 'Connect to box' button to login" : ex.Message;
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsFetchingData = false;
                // The browser stays visible only when the navigated path contains "sso", compared
                // case-insensitively; otherwise it is hidden.
                WebBrowserVisibility = e.Uri.LocalPath.ToLower().Contains("sso") ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private static string CreateAuthState()
        {
            // 32 random bytes become 64 uppercase hexadecimal characters: BitConverter.ToString
            // gives pairs such as "3F-A0-…", and the dashes are removed.
            using (var rng = new RNGCryptoServiceProvider())
            {
                byte[] bytes = new byte[32];
                rng.GetBytes(bytes);
                return BitConverter.ToString(bytes).Replace("-", "");
            }
        }

        private bool IsExpectedAuthState(Uri uri)
        {
            // Fails while no state has been issued, and the ordinal comparison makes letter case
            // count.
            return !string.IsNullOrEmpty(authState) && string.Equals(GetQueryValue(uri, "state"), authState, StringComparison.Ordinal);
        }

        private static string GetQueryValue(Uri uri, string name)
        {
            // Returns the value of the first matching parameter, string.Empty when the key has no
            // '=', or null when it is absent. For "?code=x&state=a%2Bb" and name "state" the
            // result is "a+b". A literal '+' becomes a space before unescaping, so "state=a+b"
            // yields "a b".
            foreach (string pair in uri.Query.TrimStart('?').Split('&'))
            {
                int index = pair.IndexOf('=');
                string key = index < 0 ? pair : pair.Substring(0, index);
                if (Uri.UnescapeDataString(key) == name)
                    return index < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(index + 1).Replace('+', ' '));
            }
            return null;
        }

        public void OpenSourceExplorer(bool isAdminAccount)
        {
            // Stores the account type chosen on the home screen, hides the home screen and starts
            // sign-in. LoadSourceExplorer is async void, so this returns before sign-in finishes.
            IsAdminOrCoAdmin = isAdminAccount;
            HomeScreenVisibility = Visibility.Collapsed;
            LoadSourceExplorer();
        }

        public void LoadCompleted(NavigationEventArgs e)
        {
            // The busy state follows whether the token exchange has begun, and the browser is
            // hidden only on the blank page.
            IsFetchingData = _isFetchDataStarted;
            WebBrowserVisibility = e.Uri.LocalPath == SKConstant.BlankPath ? Visibility.Collapsed : Visibility.Visible;

            BrowserVisibilityMessage message = new BrowserVisibilityMessage()
            { ViewModelId = ViewModelId, WebBrowserVisibility = this.WebBrowserVisibility };
            // This screen receives its own message too, but Handle then finds equal visibility and
            // does nothing.
            EventAggregator?.PublishOnCurrentThread(message);
        }

        public void Navigating()
        {
            // Each navigation hides the browser and shows the busy state until LoadCompleted
            // decides again.
            IsFetchingData = true;
            WebBrowserVisibility = Visibility.Collapsed;
        }

        public async void WebView2_NavigationCompleted(object obj, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                // WebView2 counterpart of SourceNavigated: it reads the control's current Source
                // instead of event arguments.
                var webview = obj as WebView2;
                // Any Source containing "access_denied" ends sign-in with the access-denied
                // message and hides both the browser and the explorer pane.
                if (webview.Source.AbsoluteUri.Contains("access_denied"))
                {
                    HasErrors = true;
                    _isFetchDataStarted = false;
                    IBExplorerVisibility = WebBrowserVisibility = Visibility.Collapsed;
                    ErrorMsg = "Access Denied, click on 'Connect to box' button to login";
                }
                else
                {
                    using (CloudHelperMethods cloudHelperMethods = new CloudHelperMethods())
                    {
                        // Other pages keep the browser visible; it is hidden again only after the
                        // Box explorer has loaded.
                        WebBrowserVisibility = Visibility.Visible;

                        cloudHelperMethods.MigrationConfig = MigrationConfig;
                        IsFetchingData = true;
                        if (webview.Source.Host.Equals(CloudConfig.BoxConfig.RedirectUri.Host))
                        {
                            // The same state check as in SourceNavigated guards the code exchange.
                            if (!IsExpectedAuthState(webview.Source))
                                throw new InvalidOperationException("Access Denied, click on 'Connect to box' button to login");
                            _isFetchDataStarted = true;
                            IBExplorerVisibility = Visibility.Visible;
                            string requestParameter =
                                $"grant_type=authorization_code&code={cloudHelperMethods.GetAuthCode(webview.Source)}&client_id={CloudConfig.BoxConfig.ClientId}&client_secret={CloudConfig.BoxConfig.ClientSecret}";
                            BoxToken = await Task.Run(() => _boxService.InitializeAccessToken(requestParameter));
                            SourceExplorer = new BoxExplorerViewModel(_boxService, EventAggregator, ViewModelId, MigrationConfig, IsAdminOrCoAdmin)
                            {
                                AllowMultiResourceSelection = true
                            };
                            await SourceExplorer.GetCurrentUserDetails();
                            await SourceExplorer.InitializeResource(IsAdminOrCoAdmin);
                            SourceExplorer.PropertyChanged += SourceExplorerEventReciever;
                            ConnectionBtnTxt = $"Connected with {SourceExplorer.LoginUserName} (click here to sign in with another account)";
                            WebBrowserVisibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HasErrors = true;
                _isFetchDataStarted = false;
                IBExplorerVisibility = Visibility.Collapsed;
                // Same message mapping as in SourceNavigated; the browser keeps whatever
                // visibility it had when the failure happened.
                ErrorMsg = ex.Message == "The given key was not present in the dictionary." ? "Access Denied, click on 'Connect to box' button to login" : ex.Message;
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                IsFetchingData = false;
            }
        }

        public async void ShowPropertyTemplateDialog(ActionType actionType = ActionType.Copy)
        {
            // Nothing happens unless the low-disk-space check lets the job proceed.
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    IsBusy = true;
                    // Copy is the default; StartPostCheckMigrationMessage passes Reconcile.
                    ActionType = actionType;
                    _contentMigrationInputPackage = new ContentMigrationInputPackage()
                    {
                        TargetConnection = TargetConnection,
                        TargetList = TargetExplorer.SelectedResource.Resource
                    };
                    MigrationConfig.ActionType = actionType;
                    // The destination site URL always ends with '/', so "sites/a" becomes
                    // "sites/a/".
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);

                    // Turbo is offered only with an Azure connection and an on-premises target; a
                    // non-empty Box UserId marks an admin account and also turns on unique
                    // permissions.
                    PropertyTemplateDialogViewModel propertyTemplateDialog = new PropertyTemplateDialogViewModel(MigrationBaseFactory,
                        EventAggregator, _contentMigrationInputPackage, ViewModelId, MigrationModule.BoxImport)
                    {
                        ShowTurboButton = HasAzureConection && TargetConnection.Environment == SharePointEnvironment.OnPremises,
                        ShowMapContentType = false,
                        BoxItems = SourceExplorer.SelectedResources,
                        DestFolderUrl = TargetItemsExplorer.FolderUrl,
                        BoxLoginUserName = SourceExplorer.LoginUserName,
                        IsAdminAccount = !string.IsNullOrEmpty(_boxService.UserId)
                    };
                    propertyTemplateDialog.IsUniquePermissions = string.IsNullOrEmpty(_boxService.UserId) ? false : true;
                    var dialogResult = await DialogManager.ShowModalPopup(propertyTemplateDialog, this);
                    // Only OK starts the job; Data holds the template options and ExtraData the
                    // copy options, both read throughout StartMigrate and the hierarchy walk.
                    if (dialogResult.Result == MetroDialogResult.Ok)
                    {
                        _cmTemplateMessage = (ContentMigrationTemplateMessage)dialogResult.Data;
                        _importCopyOptionsMessage = (ImportCopyOptionsMessage)dialogResult.ExtraData;
                        // Awaited inside the try, so IsBusy stays set for the whole job and any
                        // exception escaping StartMigrate is logged here.
                        await StartMigrate();
                    }
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        public async void ShowInventoryOptions()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog())
            {
                try
                {
                    IsBusy = true;
                    InventoryOptionsDialogViewModel inventoryOptionsDialogViewModel = new InventoryOptionsDialogViewModel(EventAggregator,
                        ViewModelId, MigrationModule.BoxImport, MigrationConfig, TargetConnection);
                    var dialogResult = await DialogManager.ShowModalPopup(inventoryOptionsDialogViewModel, this);
                    if (dialogResult.Result == MetroDialogResult.Ok)
                    {
                        StartInventoryMessage message = (StartInventoryMessage)dialogResult.Data;
                        // Only the copy options are kept; the walk reads ReplaceWith,
                        // CanAllowSpecialChars and SPVersion from them during inventory.
                        _importCopyOptionsMessage = message.ImportCopyOptionsMessage;
                        await StartPreparingInventory();
                    }
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex, "");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        private List<SKPeopleOrGroupInfo> GetSavedPeopleOrGroupMappings()
        {
            // The key is the Box login name, "::", then the target root site URL forced to end in
            // '/', so login "u" with root "r" gives "u::r/".
            var peopleOrGroupMappings = MappingsStore.GetSavedMappings<UsersOrGroupsMappingMessage>(SKConstant.UsersOrGroupsPath, SourceExplorer.LoginUserName + "::" + TargetConnection.RootSiteUrl + (TargetConnection.RootSiteUrl.EndsWith("/") ? "" : "/"))?
                .UserOrGroupMappings;
            // The result is cached in PeopleOrGroupMappings, and StartMigrate loads saved mappings
            // only while that cache is null.
            return PeopleOrGroupMappings = peopleOrGroupMappings;
        }

        private async Task<List<SKPermission>> GetSavedPermissionLevelMappings()
        {
            // Runs on the thread pool; the key uses the target SiteUrl unchanged, with no trailing
            // slash added.
            return await Task.Run(async () =>
            {
                var permissions = MappingsStore.GetSavedMappings<PermissionLevelMappingMessage>(SKConstant.PermissionLevelPath, SourceExplorer.LoginUserName + "::" + TargetConnection.SiteUrl);
                // With nothing saved, default permissions are built through the mappings dialog
                // view model, its Save is called and its mappings are returned. Either way the
                // result is cached in PermisssionLevelMappings.
                if (permissions == null)
                {
                    PermissionLevelMappingsDialogViewModel PermissionMappingDialogView = new PermissionLevelMappingsDialogViewModel(EventAggregator, new Guid(),
                        SPContentFactory(_contentMigrationInputPackage.TargetConnection, _contentMigrationInputPackage.TargetSiteUrl, MigrationBaseFactory),
                        SPContentFactory(_contentMigrationInputPackage.TargetConnection, _contentMigrationInputPackage.TargetConnection.SiteUrl, MigrationBaseFactory),
                        MigrationConfig);
                    await PermissionMappingDialogView.GetDefaultPermissions(false);
                    PermissionMappingDialogView.Save();
                    return PermisssionLevelMappings = PermissionMappingDialogView.PermissionLevelMappings;
                }
                else
                {
                    return PermisssionLevelMappings = permissions?.PermissionMappings;

                }
            });
        }

        private async Task StartMigrate()
        {
            // Set before the try, so the hierarchy is empty even when preparation fails.
            ItemsHierarchy = new List<SKCloudItemInfo>();
            try
            {
                // PrepareForMigration runs first; the config fields below then describe this job
                // for the migrators.
                PrepareForMigration();
                // With no selected items only the finally block runs.
                if (SourceExplorer.SelectedResources.Count > 0)
                {
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.ActiveParent, Constant.Box, "");
                    MigrationConfig.DestinationConnection = TargetConnection;
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);
                    MigrationConfig.Template = null;
                    MigrationConfig.SiteTemplateMappings = null;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    MigrationConfig.IsTurbo = _cmTemplateMessage.IsTurboEnabled;
                    // The report must exist before the Insert below; Copy records an Import
                    // session and Reconcile a Migration session.
                    MigrationConfig.InitializeReport(ActionType == ActionType.Copy ? MigrationSessionType.Import : MigrationSessionType.Migration);
                    // Cached mappings are used first; saved or default ones are loaded only when
                    // nothing is cached.
                    MigrationConfig.PeopleOrGroupMappings = PeopleOrGroupMappings ?? GetSavedPeopleOrGroupMappings();
                    MigrationConfig.PermisssionLevelMappings = PermisssionLevelMappings ?? await GetSavedPermissionLevelMappings();

                    await GenerateReport(new MigrationReportSaveEventArgs()
                    { Report = MigrationConfig.Report, SaveMode = SaveMode.Insert, ControlType = SharePointSiteObject.Box });

                    ConcurrentItemsHierarchy = new ConcurrentBag<SKCloudItemInfo>();
                    // The whole walk finishes before the importer starts, because the importer
                    // receives the complete flat list.
                    await PrepareFileFolderHierarchy(SourceExplorer.SelectedResources);

                    ItemsHierarchy = ConcurrentItemsHierarchy.ToList();
                    ConcurrentItemsHierarchy = null;

                    // Range filtering works on the flattened list, after the walk.
                    if (_cmTemplateMessage != null && _cmTemplateMessage.IsFilterByRangeEnabled)
                    {
                        CloudHelper cloudHelper = new CloudHelper();
                        ItemsHierarchy = new List<SKCloudItemInfo>(cloudHelper.FilterItems(ItemsHierarchy, _cmTemplateMessage));
                    }
                    await SetRootSiteUrl();
                    CloudStorageServices services = new CloudStorageServices() { BoxService = _boxService, CloudToken = BoxToken };
                    // The listener starts before the migrator, so transferred items are consumed
                    // while they are produced.
                    BlockingCollectionHandle = Task.Run(StartListening);
                    switch (ActionType)
                    {
                        case ActionType.Copy:
                            using (ISKCloudToSPImport skMigrator = MigrationBaseFactory.GetInstance<ISKCloudToSPImport>())
                            {
                                await skMigrator.StartImportFromCloudToSp(ItemsHierarchy, CloudStorage.Box, TargetExplorer.SelectedResource.Resource, TargetItemsExplorer.FolderUrl, _importCopyOptionsMessage, _cmTemplateMessage, services);
                            }

                            // FinishAddItems closes the producer side; awaiting the listener then
                            // lets every queued item be handled before the status is set.
                            MigrationConfig.FinishAddItems();
                            await BlockingCollectionHandle;
                            MigrationStatus = MigrationStatus.Successful;
                            // Only the copy path refines the status from MigrationConfig
                            // afterwards.
                            SetMigrationStatusFromConfig();
                            break;

                        case ActionType.Reconcile:
                            using (ISKColudPostMigrator skMigrator = MigrationBaseFactory.GetInstance<ISKColudPostMigrator>())
                            {
                                await skMigrator.StartCloudPostMigration(ItemsHierarchy, TargetExplorer.SelectedResource.Resource, TargetItemsExplorer.FolderUrl, _importCopyOptionsMessage, _cmTemplateMessage, services);
                            }
                            MigrationConfig.FinishAddItems();
                            await BlockingCollectionHandle;
                            MigrationStatus = MigrationStatus.Successful;
                            break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation also closes the queue and waits for the listener before recording
                // the status.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartMigrate: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Cancelled;
            }
            catch (Exception ex)
            {
                // Any other failure takes the same close-and-wait path, then logs and records
                // Failure.
                MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogException(ex, "");
                MigrationStatus = MigrationStatus.Failure;
            }
            finally
            {
                // Runs on every outcome: updates the report, re-enables the source connection,
                // refreshes recent sessions and the target items pane, then shows the completion
                // dialog, whose second argument is true only for Copy.
                await GenerateReport(new MigrationReportSaveEventArgs()
                { Report = MigrationConfig.Report, SaveMode = SaveMode.Update, ControlType = SharePointSiteObject.Box });
                NotifyMigrationCompleted();
                IsSrcConnectionEnabled = true;
                EventAggregator?.PublishOnBackgroundThread(new UpdateRecentSessions() { IsUpdate = true });
                if (TargetItemsExplorer != null) await TargetItemsExplorer.RefreshCollection();
                ShowMigrationCompletionDialog(ActionType, ActionType == ActionType.Copy);
            }
        }

        public async Task PrepareFileFolderHierarchy(List<BoxItem> items, BoxItem parentItem = null, string asUserId = null)
        {
            // Walks Box items depth-first in batches of two. Both items of a batch run
            // concurrently on the thread pool, and the next batch waits for them. Folders add
            // their own record and then recurse into their children, passing themselves as parent.
            foreach (var batchItems in items.Batch(2))
            {
                IEnumerable<Task> batchItemsTask = batchItems.Select(item => Task.Run(async () =>
                {
                    try
                    {
                        // Cancellation is checked per item and rethrown below, so Task.WhenAll
                        // carries it out and ends the whole walk.
                        MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                        string extension = string.Empty;
                        string itemTitle = item.Name;
                        if (item.Type == BoxModelItemType.File)
                        {
                            // Only a dot after the first character splits off an extension:
                            // "report.final.docx" gives "report.final" and ".docx", while
                            // ".gitignore" keeps its whole name and no extension.
                            var index = item.Name.LastIndexOf(".", StringComparison.Ordinal);
                            if (index > 0)
                            {
                                extension = item.Name.Substring(index);
                                itemTitle = item.Name.Substring(0, index);
                            }
                            // When special characters are replaced, the SharePoint version comes
                            // from the copy options for inventory and from the destination
                            // connection otherwise. Then every "vti_" becomes ReplaceWith, or "_"
                            // when that is empty. The extension is added back afterwards, so these
                            // replacements leave it unchanged.
                            itemTitle = (_importCopyOptionsMessage.CanAllowSpecialChars ? (StringExtension.ReplaceCharacters(itemTitle, _importCopyOptionsMessage.ReplaceWith, ActionType == ActionType.Inventory
                                ? _importCopyOptionsMessage.SPVersion : MigrationConfig.DestinationConnection.SPVersion)) : itemTitle).Replace("vti_", !string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? _importCopyOptionsMessage.ReplaceWith : "_");
                            itemTitle += extension;
                        }
                        else
                        {
                            // Folders get the same cleaning on their whole name.
                            itemTitle = (_importCopyOptionsMessage.CanAllowSpecialChars ? (StringExtension
                                .ReplaceCharacters(item.Name, _importCopyOptionsMessage.ReplaceWith, ActionType == ActionType.Inventory
                                    ? _importCopyOptionsMessage.SPVersion : MigrationConfig.DestinationConnection.SPVersion)) : item.Name).Replace("vti_", !string.IsNullOrEmpty(_importCopyOptionsMessage.ReplaceWith) ? _importCopyOptionsMessage.ReplaceWith : "_");
                        }
                        // A fresh GUID per record; a folder stores it in TurboId so its children's
                        // ParentId points to it, and items without a parent get an empty ParentId.
                        string id = Convert.ToString(Guid.NewGuid());
                        // IsRootItem is true when the Box parent id is "0", the id
                        // StartPreparingInventory uses to list a user's top-level items.
                        SKCloudItemInfo spItem = new SKCloudItemInfo()
                        {
                            Url = item.Url,
                            ItemId = item.Id,
                            ID = id,
                            ParentId = parentItem?.TurboId ?? "",
                            Name = itemTitle,
                            NameWithOutExtension = itemTitle,
                            SourceItemTitle = item.Name,
                            Author = item.Created_by?.Name,
                            Created = item.Created_at,
                            Editor = item.Modified_by?.Name,
                            Modified = item.Modified_at,
                            IsRootItem = item.Parent?.Id == "0",
                            OwnedById = item.Owned_By?.Id,
                            SharingLink = PreapareSharingLink(item.Shared_link),
                            AdditionalInfo = item.AsUserId
                        };
                        // Inventory roots go under the explorer's ActiveParent, where "/" counts
                        // as empty: title "a" gives "/a", and ActiveParent "/Docs" gives
                        // "/Docs/a". Other items append the cleaned title to the parent's Url, and
                        // a missing parent gives "/" plus the title.
                        spItem.Url = (ActionType == ActionType.Inventory && parentItem == null) ? (SourceExplorer.ActiveParent == "/" ? "" : SourceExplorer.ActiveParent) + '/' + itemTitle : parentItem?.Url + '/' + itemTitle;
                        // The path is written back to the BoxItem because that item becomes the
                        // parent in the recursive call, and LogErrorInReport reads item.Url.
                        item.Url = spItem.Url;
                        // Below the root level AbsoluteUrl appends the original Box name, while
                        // Url uses the cleaned title.
                        spItem.AbsoluteUrl = (ActionType == ActionType.Inventory && parentItem == null) ? (SourceExplorer.ActiveParent == "/" ? "" : SourceExplorer.ActiveParent) + '/' + itemTitle : parentItem?.AbsoluteUrl + '/' + item.Name;
                        item.AbsoluteUrl = spItem.AbsoluteUrl;

                        if (item.Type == BoxModelItemType.File)
                        {
                            spItem.Type = SharePointSiteObject.BoxFile;
                            spItem.Size = item.Size;
                            spItem.Extension = extension;
                            ConcurrentItemsHierarchy.Add(spItem);
                        }
                        else
                        {
                            spItem.Size = item.Size;
                            spItem.Type = SharePointSiteObject.BoxFolder;
                            item.TurboId = id;
                            ConcurrentItemsHierarchy.Add(spItem);

                            // Children are listed with the as-user id only after the folder's own
                            // record is added, and ItemsCount records their number before
                            // recursing.
                            List<BoxItem> subfolderItems = await Task.Run(() => _boxService.GetFolderItems(item, asUserId));
                            spItem.ItemsCount = subfolderItems.Count;
                            await PrepareFileFolderHierarchy(subfolderItems, item);
                            subfolderItems = null;
                        }
                        extension = null;
                        itemTitle = null;
                        id = null;
                        spItem = null;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        Exception ex = e;
                        // Other errors are written to the report for this item, and the walk goes
                        // on with the remaining items; a folder whose listing failed has no
                        // children walked.
                        LogErrorInReport(SKHelper.GetExceptionMessage(ex), item);
                        MigrationConfig.Logger.LogException(ex, "");
                    }
                }));
                // Waiting per batch keeps at most two items of one list in flight; each nested
                // folder runs its own batches inside its parent's task.
                await Task.WhenAll(batchItemsTask);
            }
        }

        private void LogErrorInReport(string errorMessage, BoxItem item)
        {
            // Inventory jobs record an errored InventoryItem tagged UnexpectedError, copy and
            // reconcile jobs an errored TransferredItem; both are sent with BulkInsert, and a
            // missing report gives Guid.Empty as the session or report id.
            if (ActionType == ActionType.Inventory)
            {
                List<WarningOrErrorTag> lstErrorTags = new List<WarningOrErrorTag>
                {
                    WarningOrErrorTag.UnexpectedError
                };
                InventoryItem inventoryItem = new InventoryItem()
                {
                    Name = item.Name,
                    SessionId = MigrationConfig.Report?.Id ?? Guid.Empty,
                    Type = (item.Type == BoxModelItemType.Folder) ? SKFileSystemObjectType.Folder : SKFileSystemObjectType.File,
                    NoOfFiles = 0,
                    Status = ItemMigrationStatus.Errored,
                    Tags = lstErrorTags,
                    PathLength = item.Url.Length,
                    Path = item.Url,
                    FileId = item.Id,
                    FullPath = item.Url,
                    Size = item.Size,
                    Created = item.Created_at,
                    Modified = item.Modified_at
                };
                MigrationConfig.NotifyItemTransferred(inventoryItem, SaveMode.BulkInsert);
            }
            else
            {
                // The entry uses the Box folder object type and its label from
                // SKConstant.SiteObjectTypes, with the current destination web as destination.
                TransferredItem transferedItem = new TransferredItem()
                {
                    Date = DateTime.Now,
                    Action = MigrateAction.UnexpectedError,
                    Details = errorMessage,
                    Title = item.Name,
                    SourceSiteName = item.Name,
                    SourcePath = item.Url,
                    Status = ItemMigrationStatus.Errored,
                    SPObject = SharePointSiteObject.BoxFolder,
                    DestinationSiteUrl = MigrationConfig.CurrentDestinationWeb.SiteUrl,
                    DestinationTitle = MigrationConfig.CurrentDestinationWeb.SiteName,
                    PreCheckPriority = PreCheckItemPriority.Low,
                    Type = SKConstant.SiteObjectTypes[SharePointSiteObject.BoxFolder]
                };
                MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs()
                {
                    Item = transferedItem,
                    ReportId = MigrationConfig.Report?.Id ?? Guid.Empty,
                    SaveMode = SaveMode.BulkInsert
                });
            }
        }

        private async Task StartPreparingInventory()
        {
            // The same mode rules as CanStartInventory are checked again; when they fail nothing
            // runs, not even the finally block.
            if ((SourceExplorer.UsersVisibility == Visibility.Visible && SourceExplorer.SelectedUsers.Count > 0) ||
                        (SourceExplorer.UsersVisibility == Visibility.Collapsed && SourceExplorer.SelectedResources.Count > 0 && !IsMigrationInProgress))
            {
                ItemsHierarchy = new List<SKCloudItemInfo>();
                // Set for the whole run and cleared in the finally block.
                IsInventoryStatistics = true;
                try
                {
                    ActionType = ActionType.Inventory;
                    PrepareForMigration();
                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.MigrationModule = MigrationModule.BoxImport;
                    MigrationConfig.DestinationConnection = TargetConnection;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.ActiveParent, "Import from Box", "");
                    // The destination web carries only the SharePoint version from the options as
                    // its name, and the report's DestinationName gets the same text.
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo("", _importCopyOptionsMessage.SPVersion.ToString(), "");
                    MigrationConfig.Template = null;
                    MigrationConfig.SiteTemplateMappings = null;
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    MigrationConfig.IsTurbo = false;
                    MigrationConfig.InitializeReport(MigrationSessionType.Inventory, MigrationModule.BoxImport);
                    MigrationConfig.Report.DestinationName = _importCopyOptionsMessage.SPVersion.ToString();
                    await GenerateReport(new MigrationReportSaveEventArgs()
                    { Report = MigrationConfig.Report, SaveMode = SaveMode.Insert });

                    // The progress text is shown before the walk starts.
                    MigrationConfig.NotifyProgress(Constant.FetchingRequiredData);
                    ConcurrentItemsHierarchy  = new ConcurrentBag<SKCloudItemInfo>();
                    // User mode walks each selected user's top-level folder, id "0", as that user,
                    // one user after another; resource mode walks the explorer's selection.
                    if (SourceExplorer.UsersVisibility == Visibility.Visible)
                    {
                        foreach (var user in SourceExplorer.SelectedUsers)
                        {
                            List<BoxItem> rootItems = await Task.Run(() => _boxService.GetFolderItems(new BoxItem() { Id = "0" }, user.Id));
                            await PrepareFileFolderHierarchy(rootItems, asUserId: user.Id);
                        }
                    }
                    else
                    {
                        await PrepareFileFolderHierarchy(SourceExplorer.SelectedResources);
                    }

                    ItemsHierarchy = ConcurrentItemsHierarchy.ToList();
                    ConcurrentItemsHierarchy = null;
                    using (CloudInventory cloudInventory = new CloudInventory(MigrationBaseFactory))
                    {
                        // The listener starts before data preparation, so inventory items are
                        // consumed as they arrive.
                        BlockingCollectionHandle = Task.Run(StartInventoryListening);

                        cloudInventory.CloudStorageServices = new CloudStorageServices() { BoxService = _boxService, CloudToken = BoxToken };
                        await cloudInventory.StartPrepareCloudInventoryData(ItemsHierarchy, _importCopyOptionsMessage);
                    }
                    // CompleteAdding ends the inventory queue so the listener can finish; every
                    // path does this before awaiting it.
                    MigrationConfig.InventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;
                    MigrationStatus = MigrationStatus.Successful;
                }
                catch (OperationCanceledException)
                {
                    MigrationConfig.InventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogError("StartPreparingInventory: Operation cancelled by User");
                    MigrationStatus = MigrationStatus.Cancelled;
                }
                catch (Exception ex)
                {
                    MigrationConfig.InventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogException(ex, "");
                    MigrationStatus = MigrationStatus.Failure;
                }
                finally
                {
                    IsInventoryStatistics = false;
                    // Marked complete even after cancellation or failure, and the report is then
                    // updated.
                    MigrationConfig.Report.IsInventoryCompleted = true;
                    await GenerateReport(new MigrationReportSaveEventArgs()
                    {
                        Report = MigrationConfig.Report,
                        SaveMode = SaveMode.Update,
                        ControlType = SharePointSiteObject.InventoryList
                    });
                    NotifyMigrationCompleted();
                    EventAggregator?.PublishOnBackgroundThread(new UpdateRecentSessions() { IsUpdate = true });
                    // Inventory always passes false as the second argument.
                    ShowMigrationCompletionDialog(ActionType, false);
                }
            }
        }

        public void Handle(CloseDialogMessage message)
        {
            // Only the dialog type named in the message is closed; closing the completion dialog
            // also drops the report and clears the cancellation flag.
            if (message != null && message.ViewModelId == ViewModelId)
            {
                if (message.DialogType == typeof(AddConnectionDialogViewModel))
                {
                    AddConnectionDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    IsCancellationInProgress = false;
                    MigrationConfig.Report = null;
                    MigrationCompleteDialogVisibility = Visibility.Collapsed;
                }
                else if (message.DialogType == typeof(ActionFailureDialogViewModel))
                {
                    ActionFailureDialogViewModel = null;
                    ActionFailureDialogVisibility = Visibility.Collapsed;
                }
            }
        }

        public void Handle(FetchListItemsMessage message)
        {
            // Opening a list in the left explorer swaps in its items pane, hides the site explorer
            // and locks the destination connection until a SwitchToResourceExplorerMessage
            // arrives.
            if (message != null && message.ViewModelId == ViewModelId && message.ExplorerPosition == ExplorerPosition.Left)
            {
                TargetItemsExplorer = new ListItemExplorerViewModel(MigrationBaseFactory, EventAggregator, SPContentFactory(TargetExplorer.Connection, message.CurrentSiteUrl, MigrationBaseFactory),
                    message.List, ExplorerPosition.Left, ViewModelId, null, null);
                TargetItemsExplorer.PropertyChanged += TargetItemsExplorer_PropertyChanged;
                TargetExplorerVisibility = Visibility.Collapsed;
                IsDestConnectionEnabled = false;
            }
        }

        public void Handle(SwitchToResourceExplorerMessage message)
        {
            // The reverse of FetchListItemsMessage: the site explorer returns and the destination
            // connection can be changed again.
            if (ViewModelId == message.ViewModelId && message.ExplorerPosition == ExplorerPosition.Left)
            {
                TargetExplorerVisibility = Visibility.Visible;
                IsDestConnectionEnabled = true;
                // The items pane gives way to the sites and lists, so another list can be opened.
                TargetItemsExplorer = null;
            }
        }

        public override void Handle(DraggedMessage message)
        {
            // Dropping onto a SharePoint library opens the copy dialog, but only when
            // CanShowPropertyTemplateDialog allows it.
            if (ViewModelId == message.ViewModelId && message.SharePointSiteObject == SharePointSiteObject.Library && CanShowPropertyTemplateDialog)
                ShowPropertyTemplateDialog();
        }

        public void Handle(BrowserVisibilityMessage message)
        {
            if (message.ViewModelId == ViewModelId)
            {
                // Once the Box explorer is visible, browser messages are ignored, as are messages
                // that match the current state; otherwise the browser is shown or hidden as the
                // message says.
                if (IBExplorerVisibility == Visibility.Visible ||
                    (WebBrowserVisibility == message.WebBrowserVisibility))
                {
                    return;
                }
                else
                {
                    if (message.WebBrowserVisibility == Visibility.Collapsed)
                    {
                        WebBrowserVisibility = Visibility.Collapsed;
                    }
                    else if (message.WebBrowserVisibility == Visibility.Visible
                        && WebBrowserVisibility == Visibility.Collapsed)
                    {
                        WebBrowserVisibility = Visibility.Visible;
                    }
                }
            }
        }

        public void Handle(StartPostCheckMigrationMessage message)
        {
            if (ViewModelId == message.ViewModelId)
            {
                // Clears the completion dialog and the report, then opens the template dialog in
                // reconcile mode with IsAutoPostMigration set around the call.
                IsCancellationInProgress = false;
                MigrationConfig.Report = null;
                MigrationCompleteDialogVisibility = Visibility.Collapsed;
                IsAutoPostMigration = true;
                ShowPropertyTemplateDialog(ActionType.Reconcile);
                IsAutoPostMigration = false;
            }
        }

        SKSharingLink PreapareSharingLink(BoxSharedLink boxSharedLink)
        {
            // Maps a Box shared link onto the SharePoint sharing model, and a missing link gives
            // null; the link counts as active when it has no unshare time or that time is still
            // later than the local DateTime.Now.
            if (boxSharedLink == null) return null;
            SKSharingLink sPSharingLink = new SKSharingLink()
            {
                CanBlocksDownload = boxSharedLink.Permissions.CanDownload,
                CanUpdatePassword = boxSharedLink.IsPasswordEnabled,
                Expiration = boxSharedLink.UnsharedAt,
                AllowsAnonymousAccess = boxSharedLink.Access.EqualInvariant("open"),
                IsActive = boxSharedLink.UnsharedAt == null ? true : DateTime.Now < boxSharedLink.UnsharedAt,
                LinkKind = GetSharepointLinkKind(boxSharedLink)
            };
            return sPSharingLink;
        }

        private SharingLinkKind GetSharepointLinkKind(BoxSharedLink boxSharingLink)
        {
            // The first match wins. A password-protected open link, or any link that allows
            // download, is Flexible; other open links are AnonymousEdit; company links are
            // OrganizationEdit; everything else is Flexible. For example, access "open" without
            // password or download gives AnonymousEdit, and "company" with download allowed gives
            // Flexible.
            if ((boxSharingLink.IsPasswordEnabled && boxSharingLink.Access.EqualInvariant("open"))
                || boxSharingLink.Permissions.CanDownload)
                return SharingLinkKind.Flexible;
            else if (boxSharingLink.Access.EqualInvariant("open"))
                return SharingLinkKind.AnonymousEdit;
            else if (boxSharingLink.Access.EqualInvariant("company"))
                return SharingLinkKind.OrganizationEdit;
            else return SharingLinkKind.Flexible;
        }
    }
}
