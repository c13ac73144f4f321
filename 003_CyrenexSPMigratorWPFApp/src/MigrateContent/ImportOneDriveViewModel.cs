/*
 * Drives an import from a signed-in OneDrive account into a SharePoint list or library, and can
 * also run post-migration checks or an inventory of the selected OneDrive items. Sign-in runs in
 * an embedded browser: LoadSourceExplorer points SourceUrl at an OAuth 2.0 authorize or logout
 * address, and when navigation reaches the redirect host the returned code is exchanged for a
 * token, a OneDriveExplorerViewModel is built for the left pane and the owner's name goes on the
 * connect button. The right pane starts as a SharePoint site and list explorer picked through a
 * connection dropdown, and switches to a list-item explorer when event aggregator messages open or
 * close a list. Each run flattens the selected OneDrive items into ItemsHierarchy recursively,
 * saves a report before and after the work, and runs a background listener task that the run ends
 * by closing the item feed in MigrationConfig and awaiting.
 */
using Autofac;
using Caliburn.Micro;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Cyrenex.SPMigrator.Connectors;
using Cyrenex.SPMigrator.Helper.Cloud;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Helper.Notification;
using Cyrenex.SPMigrator.Helper.ViewModel;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Cloud.OneDrive;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Connections;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.PostMigration;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Cloud;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.WPF.App.Controls;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.ActionFailureDialog;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Models;
using Cyrenex.SPMigrator.WPF.App.ResourceExplorerBase;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using IContainer = System.ComponentModel.IContainer;

namespace Cyrenex.SPMigrator.WPF.App.MigrateContent
{
    /// <summary>
    /// Each message handler first compares the message's ViewModelId with this instance's and
    /// ignores messages meant for other screens, because all of them receive every published
    /// message.
    /// </summary>
    public class ImportOneDriveViewModel : MigrationBaseScreen,
        IHandle<CloseDialogMessage>,
        IHandle<FetchListItemsMessage>,
        IHandle<SwitchToResourceExplorerMessage>,
        IHandle<Messages.BrowserVisibilityMessage>,
        IHandle<Messages.StartPostCheckMigrationMessage>
    {
        #region Properties

        #region Explorer

        #region Drive Explorer
        /// <summary>
        /// Stays null until sign-in completes, which keeps CanStartInventory and
        /// CanShowPropertyTemplateDialog false; the setter re-raises both because each reads the
        /// explorer's selection count.
        /// </summary>
        private OneDriveExplorerViewModel sourceExplorer;
        public OneDriveExplorerViewModel SourceExplorer
        {
            get { return sourceExplorer; }
            set
            {
                sourceExplorer = value;

                NotifyOfPropertyChange(() => SourceExplorer);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
                NotifyOfPropertyChange(() => CanStartInventory);
            }
        }

        /// <summary>
        /// Replaced with a new explorer each time the TargetConnection setter accepts a connection.
        /// </summary>
        private ResourceExplorerViewModel targetExplorer;
        public ResourceExplorerViewModel TargetExplorer
        {
            get { return targetExplorer; }
            set
            {
                targetExplorer = value;

                NotifyOfPropertyChange(() => TargetExplorer);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
            }
        }

        /// <summary>
        /// Non-null only while a target list is open: the FetchListItemsMessage handler creates it
        /// and the SwitchToResourceExplorerMessage handler and ReleaseResources set it back to
        /// null.
        /// </summary>
        private ListItemExplorerViewModel targetItemsExplorer;
        public ListItemExplorerViewModel TargetItemsExplorer
        {
            get { return targetItemsExplorer; }
            set
            {
                targetItemsExplorer = value;

                NotifyOfPropertyChange(() => TargetItemsExplorer);
            }
        }

        private Connection targetConnection;
        public Connection TargetConnection
        {
            get { return targetConnection; }
            set
            {
                // Null connections and connections flagged IsNew are ignored, so the previous
                // target and its explorer stay in place.
                if (value != null && !value.IsNew)
                {
                    targetConnection = value;

                    // The loader lambda reads the targetConnection field when the explorer asks
                    // for children, not when this line runs.
                    TargetExplorer = new ResourceExplorerViewModel(this.MigrationBaseFactory,
                        input => this.ResourceExplorerBase.LoadChildren(input, targetConnection, true),
                        targetConnection.SiteUrl,
                        EventAggregator, targetConnection, ResourceExplorerType.SharePoint, ExplorerPosition.Right,
                        ViewModelId);

                    // DisplayName is raised because its text contains the target site's name.
                    NotifyOfPropertyChange(() => DisplayName);
                }
            }
        }

        #endregion

        #region Visibility
        /// <summary>
        /// Visible shows the site and list tree; Collapsed means a list's items pane is showing,
        /// and CanShowPropertyTemplateDialog requires Collapsed, so a copy can only start once a
        /// destination list is open.
        /// </summary>
        private Visibility targetExplorerVisibility;
        public Visibility TargetExplorerVisibility
        {
            get { return targetExplorerVisibility; }
            set
            {
                targetExplorerVisibility = value;

                NotifyOfPropertyChange(() => TargetExplorerVisibility);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
            }
        }
        #endregion

        #endregion Explorer

        /// <summary>
        /// Bound to the embedded browser's address; an equal Uri raises no change notification
        /// because the != operator on Uri compares values.
        /// </summary>
        private Uri sourceUrl;
        public Uri SourceUrl
        {
            get { return sourceUrl; }
            set
            {
                if (sourceUrl != value)
                {
                    sourceUrl = value;
                    NotifyOfPropertyChange(() => SourceUrl);
                }
            }
        }

        /// <summary>
        /// A flat list: children are linked to their folder through ParentId rather than nested,
        /// and the list is created again at the start of each run.
        /// </summary>
        private List<SKCloudItemInfo> itemsHierarchy;
        public List<SKCloudItemInfo> ItemsHierarchy
        {
            get { return itemsHierarchy; }
            set
            {
                itemsHierarchy = value;
                NotifyOfPropertyChange(() => ItemsHierarchy);
            }
        }

        public override string DisplayName
        {
            get
            {
                // With no target chosen the title uses Constant.Target; with a site named Sales it
                // reads "OneDrive - Sales".
                string connectionName = this.TargetConnection == null ? Constant.Target : this.TargetConnection.SiteName;
                string displayName = "OneDrive - " + connectionName;

                // Setting TabToolTip inside the getter keeps the tooltip in step with the title
                // each time the title is read.
                TabToolTip = $"{SKConstant.OneDriveToSharePoint}\r\n{displayName}";
                return displayName;
            }
        }

        private Visibility webBrowserVisibility;
        public Visibility WebBrowserVisibility
        {
            get { return webBrowserVisibility; }
            set
            {
                webBrowserVisibility = value;
                NotifyOfPropertyChange(() => WebBrowserVisibility);
            }
        }

        private bool isFetchingData;
        public bool IsFetchingData
        {
            get { return isFetchingData; }
            set
            {
                isFetchingData = value;
                NotifyOfPropertyChange(() => IsFetchingData);
            }
        }

        /// <summary>
        /// Turns Visible once the redirect has been reached and is not set back here; the
        /// BrowserVisibilityMessage handler ignores every message while it is Visible.
        /// </summary>
        private Visibility odExplorerVisibility;
        public Visibility ODExplorerVisibility
        {
            get { return odExplorerVisibility; }
            set
            {
                odExplorerVisibility = value;
                NotifyOfPropertyChange(() => ODExplorerVisibility);
            }
        }    
        
        #region Dependency

        /// <summary>
        /// The same service instance is passed to the source explorer and, through
        /// CloudStorageServices, to the migrators, and it shares this screen's MigrationConfig.
        /// </summary>
        IOneDriveService _oneDriveService { get; set; }
        /// <summary>
        /// Obtained by exchanging the authorization code and used for the owner-info request and
        /// for every migration run until the next sign-in.
        /// </summary>
        private CloudToken _oneDriveToken { get; set; }
        #endregion
        
        private bool isMigrtaionInProgress;
        /// <summary>
        /// The setter re-raises both Can flags so buttons disable while a run is active.
        /// </summary>
        public override bool IsMigrationInProgress
        {
            get { return isMigrtaionInProgress; }
            set
            {
                isMigrtaionInProgress = value;

                NotifyOfPropertyChange(() => IsMigrationInProgress);
                NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
                NotifyOfPropertyChange(() => CanStartInventory);
            }
        }

        /// <summary>
        /// Set by the template dialog or the inventory dialog; CreateFileFolderHierarchy reads its
        /// naming options, so a hierarchy can only be built after one of those dialogs returned OK.
        /// </summary>
        private ImportCopyOptionsMessage importCopyOptionsMessage { get; set; }

        private bool hasErrors;
        public bool HasErrors
        {
            get { return hasErrors; }
            set
            {
                hasErrors = value;
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        /// <summary>
        /// Set only by the property template dialog, so it stays null for a pure inventory;
        /// GenerateReport treats null as turbo off.
        /// </summary>
        private ContentMigrationTemplateMessage _cmTemplateMessage { get; set; }
        
        private string errorMsg;
        public string ErrorMsg
        {
            get { return errorMsg; }
            set
            {
                errorMsg = value;
                NotifyOfPropertyChange(() => ErrorMsg);
            }
        }

        /// <summary>
        /// Toggles the next connect click: after a completed sign-in it is true, so
        /// LoadSourceExplorer navigates to logout and clears it; the click after that goes to
        /// authorize again.
        /// </summary>
        public bool IsFetchingDataStarted { get; set; }

        /// <summary>
        /// Requires a signed-in source with at least one selected item, an idle explorer and no run
        /// in progress; SourceExplorerEventReciever re-raises it on every explorer property change.
        /// </summary>
        public bool CanStartInventory => SourceExplorer != null && SourceExplorer.SelectedResourcesCount > 0 && !SourceExplorer.IsBusy && !IsMigrationInProgress;

        /// <summary>
        /// Set once the WebView2 environment has been created so later Loaded events skip creating
        /// it again.
        /// </summary>
        public bool EnusureWebView { get; set; }

        #endregion Properties

        #region Constructor

        public ImportOneDriveViewModel(ILifetimeScope scope, IResourceExplorerBase resourceExplorerBase,
            IConnectionManager connectionsManager, ITemporaryConnectionManager temporaryConnectionManager,
            IMigrationHistoryManager migrationHistoryManager, IMetroDialogManager dialogManager, IEventAggregator eventAggregator,
            IOneDriveService oneDriveService) : base(scope, connectionsManager, temporaryConnectionManager, dialogManager, migrationHistoryManager, eventAggregator, resourceExplorerBase)
        {
            // Subscribing in the constructor means the handlers below receive messages for this
            // instance from the moment it exists.
            EventAggregator.Subscribe(this);
            // The module is written both to MigrationConfig and to the screen's own property so
            // later config users and the screen agree.
            MigrationConfig.MigrationModule = MigrationModule = MigrationModule.OneDrive;
            _oneDriveService = oneDriveService;
            // Registers the screen as the config's notifier, and the service then gets the same
            // MigrationConfig object as the screen.
            MigrationConfig.Notifier = this;
            _oneDriveService.MigrationConfig = MigrationConfig;

            ConnectionBtnTxt = "Connect To One Drive";
            // By default Collapsed is set
            WebBrowserVisibility = ODExplorerVisibility = Visibility.Collapsed;
            // The right pane opens on the site and list tree; no list is open yet.
            TargetExplorerVisibility = Visibility.Visible;

            // Right side connection explorer
            TargetConnectionExplorer = new ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.Target,
                eventAggregator, ViewModelId, null);
            // Detached again in ReleaseResources so the dropdown holds no callback into this
            // screen after release.
            TargetConnectionExplorer.ConnectionSelected += TargetConnectionSelected;
        }
        
        #endregion Constructor

        #region async void Method

        #region WebClient

        /// <summary>
        /// webView2_Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void WebView2Loaded(object sender, EventArgs e)
        {
            try
            {
                // When the Edge WebView2 runtime is missing, a dialog with the download address is
                // shown and EnusureWebView stays false, so the next Loaded event checks again.
                if (!RegistryHelper.IsWebViewIsInstalled(MigrationConfig.Logger))
                {
                    MigrationConfig.Logger.LogInfoMessage("Save: Webview2 not available.");
                    await DialogManager.ShowModalPopup(new ConfirmDialogViewModel("Warning",
                        $"Edge runtime is not up to date or you do not have it on your system. Download and run the Edge bootstrapper, this will automatically install the latest version of Edge runtime for your system", "OK", DialogButtons.OKCancel, 80, true, Constant.WebView2URI),
                        this);
                    return;
                }
                if(!EnusureWebView)
                {
                    // The created result is not checked; the blank page and the flag are set after
                    // the call returns without throwing.
                    bool created = await WebView2Helper.CreateAndEnsureWebView2Environment(sender as WebView2,
                        MigrationConfig.Logger);

                    // navigate to empty page
                    SourceUrl = new Uri("about:blank");
                    EnusureWebView = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the flag stays false and a later Loaded event retries.
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Releases the resources.
        /// </summary>
        protected override void ReleaseResources()
        {
            // Event handlers are detached before references are dropped so the explorers no longer
            // call back into this screen, and their collections are cleared first; the base
            // release runs last.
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

        /// <summary>
        /// Clears only the state of the last run; with _cmTemplateMessage null a later report reads
        /// turbo as off until the template dialog runs again.
        /// </summary>
        protected override void ReleaseMigrationResources()
        {
            ItemsHierarchy = null;
            importCopyOptionsMessage = null;
            ItemsHierarchy = null;
            _cmTemplateMessage = null;

            base.ReleaseMigrationResources();
        }

        #endregion

        private void TargetConnectionSelected(object sender, EventArgs e)
        {
            // Selections made while a run is in progress are ignored, so the destination cannot
            // change mid-run.
            if (MigrationStatus != MigrationStatus.InProgress &&
                TargetConnectionExplorer.Connection != null)
            {
                ResetConnectionFormDigest();

                // TargetConnection and MigrationConfig.DestinationConnection are both set from
                // ModelConverter.Clone of the dropdown's connection, after the connection's form
                // digest has been reset.
                MigrationConfig.DestinationConnection = TargetConnection =
                    ModelConverter.Clone(TargetConnectionExplorer.Connection);
            }
        }

        private async Task GenerateReport(MigrationReportSaveEventArgs e)
        {
            try
            {
                // Create mode stamps the module, the ViewModelId as correlation id and the turbo
                // flag, saves the report, and keeps it as CurrentMigrationSession; Update mode
                // saves the existing report by its Id.
                if (e.SaveMode == SaveMode.Create)
                {
                    e.Report.Module = MigrationModule.OneDrive;
                    e.Report.CorrelationId = ViewModelId;
                    e.Report.IsTurboMode = _cmTemplateMessage != null ? _cmTemplateMessage.IsTurboEnabled : false;
                    await MigrationHistoryManager.SaveMigrationReportAsync(e.Report);
                    CurrentMigrationSession = e.Report;
                }
                else
                {
                    // A run that hit low data is saved with the DataLow conclusion in place of
                    // whatever status it had.
                    if (IsDataLow)
                        e.Report.Status = MigrationConclusion.DataLow;

                    await MigrationHistoryManager.UpdateMigrationReportAsync(e.Report, e.Report.Id);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the finally blocks of the runs that call
                // this still finish.
                MigrationConfig.Logger.LogException(ex, "");
            }
        }

        /// <summary>
        /// Both flags depend on the source explorer's selection count and busy state, so any
        /// property change there re-evaluates them.
        /// </summary>
        private void SourceExplorerEventReciever(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
            NotifyOfPropertyChange(() => CanStartInventory);
        }
        /// <summary>
        /// CanShowPropertyTemplateDialog reads the items explorer's IsBusy, so its changes
        /// re-evaluate the flag.
        /// </summary>
        private void TargetItemsExplorer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => CanShowPropertyTemplateDialog);
        }

        /// <summary>
        /// This will auto cancel migration if encountered Error or Warning as per the Silent mode action behaviour flag
        /// </summary>
        /// <param name="status"></param>
        public override void CancelIfRequested(ItemMigrationStatus status)
        {
            // A Failed status is checked against ErrorBehaviour and every other status against
            // WarningBehaviour; IsCancelledByBehaviour makes the cancel fire once, so with
            // ErrorBehaviour set to AbortMigration the first failure cancels and a second one does
            // nothing.
            if (((status == ItemMigrationStatus.Failed)
                        ? _cmTemplateMessage.SilentModeActionBehaviour.ErrorBehaviour == ErrorBehaviour.AbortMigration
                        : _cmTemplateMessage.SilentModeActionBehaviour.WarningBehaviour == WarningBehaviour.AbortMigration)
                    && !IsCancelledByBehaviour)
            {
                CancelSource.Cancel();
                IsCancelledByBehaviour = IsCancellationInProgress = true;
            }
        }

        public async void LoadSourceExplorer()
        {
            // Same WebView2 runtime check as WebView2Loaded: without the runtime the browser is
            // never pointed anywhere.
            if (!RegistryHelper.IsWebViewIsInstalled(MigrationConfig.Logger))
            {
                MigrationConfig.Logger.LogInfoMessage("Save: Webview2 not available.");
                await DialogManager.ShowModalPopup(new ConfirmDialogViewModel("Warning",
                    $"Edge runtime is not up to date or you do not have it on your system. Download and run the Edge bootstrapper, this will automatically install the latest version of Edge runtime for your system", "OK", DialogButtons.OKCancel, 80, true, Constant.WebView2URI),
                    this);
                return;
            }
            IsFetchingData = true;
            HasErrors = false;
            // After a completed sign-in the browser is sent to the logout endpoint so the next
            // sign-in can use another account; otherwise it goes to the authorize endpoint.
            if (IsFetchingDataStarted == true)
            {
                string url = $"{CloudConfig.OneDriveConfig.AuthBaseUrl}/oauth2/v2.0/logout?post_logout_redirect_uri={CloudConfig.OneDriveConfig.RedirectUri}";
                IsFetchingDataStarted = false;
                Uri Uri = new Uri(url);
                SourceUrl = Uri;
            }
            else
            {
                // Requests an authorization code (response_type=code) for the configured client,
                // scopes and redirect address; the navigation handlers exchange that code for a
                // token.
                string url = $"{CloudConfig.OneDriveConfig.AuthBaseUrl}/oauth2/v2.0/authorize?client_id={CloudConfig.OneDriveConfig.ClientId}&scope={CloudConfig.OneDriveConfig.Scopes}&response_type=code&redirect_uri={CloudConfig.OneDriveConfig.RedirectUri}";
                Uri Uri = new Uri(url);
                SourceUrl = Uri;
            }
            ConnectionBtnTxt = "Connect To One Drive";
            IsFetchingData = false;
            // The browser is shown only after SourceUrl has been set.
            WebBrowserVisibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// browserNavigated
        /// </summary>
        /// <param name="e"></param>
        public async void SourceNavigated(NavigationEventArgs e)
        {
            // Handles navigation events that carry NavigationEventArgs; only the host is compared,
            // so any page on the redirect host starts the code exchange.
            try
            {
                using (var cloudHelperMethods = new CloudHelperMethods())
                {
                    cloudHelperMethods.MigrationConfig = MigrationConfig;
                    IsFetchingData = true;
                    if (e.Uri.Host.Equals(CloudConfig.OneDriveConfig.RedirectUri.Host))
                    {
                        // Marking the sign-in as done first means the next connect click logs out,
                        // and the blank page stops the browser showing the redirect page.
                        IsFetchingDataStarted = true;

                        //// navigate to empty page
                        SourceUrl = new Uri("about:blank");
                        WebBrowserVisibility = System.Windows.Visibility.Collapsed;
                        ODExplorerVisibility = System.Windows.Visibility.Visible;

                        // Builds the form body of the authorization-code token request, taking the
                        // code from the redirect address.
                        var requestParameter = $"client_id={CloudConfig.OneDriveConfig.ClientId}&redirect_uri={CloudConfig.OneDriveConfig.RedirectUri}&client_secret={CloudConfig.OneDriveConfig.ClientSecret}&code={cloudHelperMethods.GetAuthCode(e.Uri)}&grant_type=authorization_code";
                        // The token exchange and the explorer construction run on the thread pool,
                        // each awaited in turn, so the explorer is built only after the token
                        // exists.
                        _oneDriveToken = await Task.Run(() => _oneDriveService.InitializeAccessToken(requestParameter));
                        await Task.Run(() => SourceExplorer = new OneDriveExplorerViewModel(_oneDriveService, EventAggregator, DialogManager, this.ViewModelId, this.MigrationConfig));

                        // Subscribed after construction so selection changes in the new explorer
                        // refresh the Can flags.
                        SourceExplorer.PropertyChanged += SourceExplorerEventReciever;

                        // The owner-info request runs on the calling thread with the new token.
                        var responseString = (string)cloudHelperMethods.GetData(SKConstant.GetOneDriveOwnerInfoUrl, _oneDriveToken, HeaderScheme.Bearer, null, 0);
                        var oneDriveItem = JsonConvert.DeserializeObject<OneDriveRootObject>(responseString);
                        // A group-owned drive shows the group's display name; otherwise the user's
                        // display name is shown.
                        ConnectionBtnTxt = "Connected with " + (oneDriveItem.OwnerDetails.Group != null ? oneDriveItem.OwnerDetails.Group.DisplayName : oneDriveItem.OwnerDetails.User.DisplayName) + " (click here to sign in with another account)";
                    }
                }
            }
            catch (Exception ex)
            {
                // The error message is shown through HasErrors and ErrorMsg, and the sign-in is
                // treated as not done so the next click goes to authorize.
                MigrationConfig.Logger.LogException(ex, "");
                HasErrors = true;
                ErrorMsg = ex.Message;
                IsFetchingDataStarted = false;
            }
            finally
            {
                // The browser is collapsed after every navigation handled here, whether or not it
                // reached the redirect host.
                IsFetchingData = false;
                WebBrowserVisibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same sign-in sequence as SourceNavigated, driven by WebView2: the host comes from the
        /// control's Source, the browser is not sent to a blank page, and it is collapsed only
        /// after a successful exchange.
        /// </summary>
        public async void WebView2_NavigationCompleted(object obj, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                var webview = obj as WebView2;
                using (var cloudHelperMethods = new CloudHelperMethods())
                {
                    cloudHelperMethods.MigrationConfig = MigrationConfig;
                    IsFetchingData = true;
                    if (webview.Source.Host.Equals(CloudConfig.OneDriveConfig.RedirectUri.Host))
                    {
                        IsFetchingDataStarted = true;
                        ODExplorerVisibility = System.Windows.Visibility.Visible;

                        var requestParameter = $"client_id={CloudConfig.OneDriveConfig.ClientId}&redirect_uri={CloudConfig.OneDriveConfig.RedirectUri}&client_secret={CloudConfig.OneDriveConfig.ClientSecret}&code={cloudHelperMethods.GetAuthCode(webview.Source)}&grant_type=authorization_code";
                        _oneDriveToken = await Task.Run(() => _oneDriveService.InitializeAccessToken(requestParameter));
                        await Task.Run(() => SourceExplorer = new OneDriveExplorerViewModel(_oneDriveService, EventAggregator, DialogManager, this.ViewModelId, this.MigrationConfig));

                        SourceExplorer.PropertyChanged += SourceExplorerEventReciever;

                        var responseString = (string)cloudHelperMethods.GetData(SKConstant.GetOneDriveOwnerInfoUrl, _oneDriveToken, HeaderScheme.Bearer, null, 0);
                        var oneDriveItem = JsonConvert.DeserializeObject<OneDriveRootObject>(responseString);
                        ConnectionBtnTxt = "Connected with " + (oneDriveItem.OwnerDetails.Group != null ? oneDriveItem.OwnerDetails.Group.DisplayName : oneDriveItem.OwnerDetails.User.DisplayName) + " (click here to sign in with another account)";
                        WebBrowserVisibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
                HasErrors = true;
                ErrorMsg = ex.Message;
                IsFetchingDataStarted = false;
            }
            finally
            {
                IsFetchingData = false;
            }
        }

        /// <summary>
        /// Hides the browser and shows the busy state while a page loads.
        /// </summary>
        public void Navigating()
        {
            IsFetchingData = true;
            WebBrowserVisibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the browser again and announces its visibility to handlers of
        /// BrowserVisibilityMessage.
        /// </summary>
        public void LoadCompleted(NavigationEventArgs e)
        {
            IsFetchingData = false;
            WebBrowserVisibility = System.Windows.Visibility.Visible;
            var message = new Messages.BrowserVisibilityMessage
            {
                ViewModelId = this.ViewModelId,
                WebBrowserVisibility = WebBrowserVisibility
            };
            // This screen's own handler also receives the message, but it returns at once because
            // the visibility already matches.
            this.EventAggregator.PublishOnCurrentThread(message);
        }

        /// <summary>
        /// Requires a signed-in source with selection, an open target list (pane Collapsed), no run
        /// in progress and an idle items explorer; the &amp;&amp; chain reaches
        /// TargetItemsExplorer.IsBusy only after the visibility test.
        /// </summary>
        public bool CanShowPropertyTemplateDialog => SourceExplorer != null && SourceExplorer.SelectedResourcesCount > 0 && TargetExplorerVisibility == Visibility.Collapsed && !IsMigrationInProgress && !TargetItemsExplorer.IsBusy;
        
        /// <summary>
        /// ShowPropertyTemplateDialog
        /// </summary>
        /// <param name="actionType"></param>
        public async void ShowPropertyTemplateDialog(ActionType actionType = ActionType.CopyEverythingToSp)
        {
            // The low-disk check runs before IsBusy is set, so a declined warning leaves the
            // screen untouched.
            if (await CheckAndShowLowDiskSpaceWarningDialog() == false)
                return;
            try
            {
                IsBusy = true;
                
                ActionType = actionType;
                // The destination list is the item selected in the right-hand resource explorer.
                var inputPackage = new ContentMigrationInputPackage { TargetConnection = TargetConnection, TargetList = TargetExplorer.SelectedResource.Resource };
                MigrationConfig.ActionType = actionType;
                // The site address gets one trailing slash: "/sites/a" becomes "/sites/a/" and
                // "/sites/a/" stays unchanged.
                MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);

                // The turbo button is offered only when an Azure connection exists and the target
                // is on-premises; content type mapping is hidden.
                var propertyTemplateDialog = new PropertyTemplateDialogViewModel(this.MigrationBaseFactory, EventAggregator, inputPackage, ViewModelId, MigrationModule.OneDrive, null)
                {
                    ShowTurboButton = HasAzureConection && TargetConnection.Environment == SharePointEnvironment.OnPremises,
                    ShowMapContentType = false,
                    OneDriveItems = SourceExplorer.SelectedResources,
                    DestFolderUrl = TargetItemsExplorer.FolderUrl
                };
                var dialogResult = await DialogManager.ShowModalPopup(propertyTemplateDialog, this);

                if (dialogResult.Result == MetroDialogResult.Ok)
                {
                    // Data carries the template settings and ExtraData the copy options;
                    // StartMigrate is awaited, so IsBusy stays true for the whole run.
                    _cmTemplateMessage = (ContentMigrationTemplateMessage)dialogResult.Data;
                    importCopyOptionsMessage = (ImportCopyOptionsMessage)dialogResult.ExtraData;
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

        public async void ShowInventoryOptions()
        {
            if (await CheckAndShowLowDiskSpaceWarningDialog() == false)
                return;
            try
            {
                IsBusy = true;
                
                // The trailing false argument is passed to the inventory dialog alongside the
                // current target connection.
                var inventoryOptionsDialogViewModel = new InventoryOptionsDialogViewModel(EventAggregator, ViewModelId, MigrationModule.OneDrive, MigrationConfig, TargetConnection, false);
                var dialogResult = await DialogManager.ShowModalPopup(inventoryOptionsDialogViewModel, this);
                if (dialogResult.Result == MetroDialogResult.Ok)
                {
                    // The dialog's Data holds a StartInventoryMessage whose copy options supply
                    // the naming rules and the SharePoint version that the inventory run reads.
                    var message = (Messages.StartInventoryMessage)dialogResult.Data;
                    importCopyOptionsMessage = message.ImportCopyOptionsMessage;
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
        #endregion

        #region Migration

        #region Turbo

        private async Task StartMigrate()
        {
            // Reset before the try so the finally block and later reads never see the previous
            // run's items.
            ItemsHierarchy = new List<SKCloudItemInfo>();
            try
            {
                PrepareForMigration();

                // With no selected items nothing is migrated, but the finally block still runs.
                if (SourceExplorer.SelectedResources.Count > 0)
                {
                    MigrationConfig.ActionType = ActionType;

                    // The source is described by the explorer's ActiveParent path with
                    // Constant.OneDrive as its name.
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.ActiveParent, Constant.OneDrive, "");
                    MigrationConfig.DestinationConnection = TargetConnection;
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo(TargetExplorer.SiteUrl.EndsWith("/") ? TargetExplorer.SiteUrl : TargetExplorer.SiteUrl + "/", TargetExplorer.SiteName, TargetExplorer.WebId);

                    // Set to null so no template or site mapping left in this MigrationConfig
                    // applies to a cloud import run.
                    MigrationConfig.Template = null;
                    MigrationConfig.SiteTemplateMappings = null;

                    // Both the token and its source go into the config so workers can observe and
                    // trigger cancellation.
                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;
                    MigrationConfig.IsTurbo = _cmTemplateMessage.IsTurboEnabled;
                    // A copy is recorded as a OneDriveToSP session; any other action here is
                    // recorded as a post-migration session.
                    MigrationConfig.InitializeReport(ActionType == ActionType.CopyEverythingToSp ? MigrationSessionType.OneDriveToSP : MigrationSessionType.OneDrivePostMigration);
                    // Saved in Create mode before any work so the report has an Id for the Update
                    // in the finally block.
                    await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Create, ControlType = SharePointSiteObject.OneDrive });

                    await CreateFileFolderHierarchy(SourceExplorer.SelectedResources);

                    // The range filter replaces ItemsHierarchy with the filtered items before
                    // anything is sent to SharePoint.
                    if (_cmTemplateMessage != null && _cmTemplateMessage.IsFilterByRangeEnabled)
                    {
                        CloudHelper cloudHelper = new CloudHelper();
                        ItemsHierarchy = new List<SKCloudItemInfo>(cloudHelper.FilterItems(ItemsHierarchy, _cmTemplateMessage));
                    }

                    await SetRootSiteUrl();

                    var services = new CloudStorageServices { OneDriveService = _oneDriveService, CloudToken = _oneDriveToken };

                    // The listener starts before the migrator so items are consumed while they are
                    // produced; each path below calls FinishAddItems before awaiting this task.
                    BlockingCollectionHandle = Task.Run(StartListening);

                    switch (ActionType)
                    {
                        case ActionType.CopyEverythingToSp:

                            using (var skMigrator = MigrationBaseFactory.GetInstance<ISKCloudToSPImport>())
                            {
                                await skMigrator.StartImportFromCloudToSp(ItemsHierarchy, CloudStorage.OneDrive,
                                    TargetExplorer.SelectedResource.Resource, TargetItemsExplorer.FolderUrl, importCopyOptionsMessage,
                                    _cmTemplateMessage, services);
                            }

                            this.MigrationConfig.FinishAddItems();
                            await BlockingCollectionHandle;

                            // A copy takes its final status from the config's results, while
                            // post-migration checks always finish as Completed.
                            SetMigrationStatusFromConfig();
                            break;
                        case ActionType.PostMigrationChecks:
                            using (var skMigrator = MigrationBaseFactory.GetInstance<ISKColudPostMigrator>())
                            {
                                await skMigrator.StartCloudPostMigration(ItemsHierarchy, TargetExplorer.SelectedResource.Resource,
                                    TargetItemsExplorer.FolderUrl, importCopyOptionsMessage, _cmTemplateMessage, services);
                            }

                            this.MigrationConfig.FinishAddItems();
                            await BlockingCollectionHandle;

                            MigrationStatus = MigrationStatus.Completed;
                            break;

                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends as Stopped and any other error as Error; both close the item
                // feed and wait for the listener before logging.
                this.MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;
                MigrationConfig.Logger.LogError("StartMigrate: Operation Cancelled by User");
                MigrationStatus = MigrationStatus.Stopped;
            }
            catch (Exception ex)
            {
                this.MigrationConfig.FinishAddItems();
                await BlockingCollectionHandle;

                MigrationConfig.Logger.LogException(ex, "");
                MigrationStatus = MigrationStatus.Error;
            }
            finally
            {
                // Runs after success, cancellation and failure alike: the report is updated,
                // completion is announced, the source connection is re-enabled and recent sessions
                // are refreshed.
                await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Update, ControlType = SharePointSiteObject.OneDrive });
                NotifyMigrationCompleted();
                IsSrcConnectionEnabled = true;
                EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });

                //Refresh Destination Items
                if (TargetItemsExplorer != null) await TargetItemsExplorer.RefreshCollection();

                // The second argument is true only for a copy run.
                ShowMigrationCompletionDialog(ActionType, ActionType == ActionType.CopyEverythingToSp);
            }
        }

        #endregion

        #region Inventory
        private async Task StartPreparingInventory()
        {
            // Runs only with a selection and no run in progress; otherwise the method returns
            // without any report.
            if (SourceExplorer.SelectedResources.Count > 0 && !IsMigrationInProgress)
            {
                this.ItemsHierarchy = new List<SKCloudItemInfo>();
                this.IsInventoryStatistics = true;
                try
                {
                    // Setting InventoryAllItems before the hierarchy is built makes
                    // CreateFileFolderHierarchy take the SharePoint version from the dialog
                    // options and build top-level paths from ActiveParent.
                    this.ActionType = ActionType.InventoryAllItems;
                    this.PrepareForMigration();

                    MigrationConfig.ActionType = ActionType;
                    MigrationConfig.MigrationModule = MigrationModule.OneDrive;
                    MigrationConfig.DestinationConnection = TargetConnection;
                    MigrationConfig.CurrentSourceWeb = new SKWebInfo(SourceExplorer.ActiveParent, "Import from OneDrive", "");
                    // An inventory has no destination site, so the destination web has an empty
                    // address and the chosen SharePoint version as its name, which is also used as
                    // the report's destination name.
                    MigrationConfig.CurrentDestinationWeb = new SKWebInfo("", importCopyOptionsMessage.SPVersion.ToString(), "");

                    MigrationConfig.Template = null;
                    MigrationConfig.SiteTemplateMappings = null;

                    MigrationConfig.CancellationToken = CancelSource.Token;
                    MigrationConfig.cts = CancelSource;

                    MigrationConfig.IsTurbo = false;

                    MigrationConfig.InitializeReport(MigrationSessionType.Inventory, MigrationModule.OneDrive);
                    MigrationConfig.Report.DestinationName = importCopyOptionsMessage.SPVersion.ToString();
                    await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Create });

                    MigrationConfig.NotifyProgress(Constant.FetchingRequiredData);
                    await CreateFileFolderHierarchy(SourceExplorer.SelectedResources);

                    using (CloudInventory cloudInventory = new CloudInventory(this.MigrationBaseFactory))
                    {
                        // The inventory listener starts before data preparation; CompleteAdding on
                        // InventoryItems runs after the CloudInventory is disposed and before the
                        // listener is awaited.
                        BlockingCollectionHandle = Task.Run(StartInventoryListening);
                        await cloudInventory.StartPrepareCloudInventoryData(ItemsHierarchy, importCopyOptionsMessage);
                    }
                    this.MigrationConfig.InventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;

                    MigrationStatus = MigrationStatus.Completed;
                }
                catch (OperationCanceledException)
                {
                    this.MigrationConfig.InventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;
                    MigrationConfig.Logger.LogError("StartPreparingInventory: Operation cancelled by User");
                    MigrationStatus = MigrationStatus.Stopped;
                }
                catch (Exception ex)
                {
                    this.MigrationConfig.InventoryItems.CompleteAdding();
                    await BlockingCollectionHandle;

                    MigrationConfig.Logger.LogException(ex, "");
                    MigrationStatus = MigrationStatus.Error;
                }
                finally
                {
                    // The report is marked inventory-completed even after a stop or an error, and
                    // it is saved with the LocalFile control type.
                    IsInventoryStatistics = false;
                    MigrationConfig.Report.IsInventoryCompleted = true;
                    await GenerateReport(new MigrationReportSaveEventArgs { Report = MigrationConfig.Report, SaveMode = SaveMode.Update, ControlType = SharePointSiteObject.LocalFile });
                    NotifyMigrationCompleted();
                    EventAggregator.PublishOnBackgroundThread(new UpdateRecentSessions { IsUpdate = true });
                    ShowMigrationCompletionDialog(ActionType, false);
                }

            }
        }
        #endregion

        #region Hierarchy

        /// <summary>
        /// CreateFileFolderHierarchy
        /// </summary>
        /// <param name="items"></param>
        private async Task CreateFileFolderHierarchy(List<OneDriveItem> items, OneDriveItem parentItem = null)
        {
            foreach (var item in items)
            {
                try
                {
                    // Checked per item, so a cancel stops the walk before the next item and its
                    // subtree.
                    MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                    string fileNameWithOutExtension = item.Name;
                    string fileExtension = string.Empty;
                    string itemName;
                    if (item.FileType != null)
                    {
                        // Only the part before the last dot is renamed: "report.v2.docx" splits
                        // into "report.v2" and ".docx"; with index 0, as in ".env", the whole name
                        // stays the base and the extension is empty.
                        int index = item.Name.LastIndexOf(".", StringComparison.Ordinal);
                        if (index > 0)
                        {
                            fileExtension = item.Name.Substring(index);
                            fileNameWithOutExtension = item.Name.Substring(0, index);
                        }

                        // When CanAllowSpecialChars is true, ReplaceCharacters runs first for the
                        // SharePoint version of the run; then SKHelper.Replace swaps "vti_" for
                        // ReplaceWith, or "_" when ReplaceWith is empty, and the extension is
                        // added back unchanged.
                        itemName = Cyrenex.SPMigrator.Helper.SKHelper.Replace(importCopyOptionsMessage.CanAllowSpecialChars ? fileNameWithOutExtension.ReplaceCharacters(importCopyOptionsMessage.ReplaceWith, ActionType == ActionType.InventoryAllItems ? importCopyOptionsMessage.SPVersion : MigrationConfig.DestinationConnection.SPVersion) : fileNameWithOutExtension, "vti_", !string.IsNullOrEmpty(importCopyOptionsMessage.ReplaceWith) ? importCopyOptionsMessage.ReplaceWith : "_", false, false);
                        itemName += fileExtension;
                    }
                    else
                        itemName = Cyrenex.SPMigrator.Helper.SKHelper.Replace(importCopyOptionsMessage.CanAllowSpecialChars ? item.Name.ReplaceCharacters(importCopyOptionsMessage.ReplaceWith, ActionType == ActionType.InventoryAllItems ? importCopyOptionsMessage.SPVersion : MigrationConfig.DestinationConnection.SPVersion) : item.Name, "vti_", !string.IsNullOrEmpty(importCopyOptionsMessage.ReplaceWith) ? importCopyOptionsMessage.ReplaceWith : "_", false, false);

                    // A new GUID per item, separate from the OneDrive id stored in ItemId.
                    var itemId = Convert.ToString(Guid.NewGuid());

                    SKCloudItemInfo itemInfo = new SKCloudItemInfo
                    {
                        Url = item.Url,
                        FullUrl = item.DownloadUrl,
                        ItemId = item.Id,
                        ID = itemId,
                        ParentId = parentItem?.TurboId ?? "",
                        Editor = item.LastModifiedBy?.User?.DisplayName,
                        Created = item.CreatedDateTime,
                        Author = item.CreatedBy?.User?.DisplayName,
                        Name = itemName,
                        AbsoluteUrl = item.Url,
                        NameWithOutExtension = fileNameWithOutExtension,
                        SourceItemTitle = item.Name,
                        Extension = fileExtension
                    };

                    // For inventory top-level items the path starts at ActiveParent, so "/Docs"
                    // and "a.txt" give "/Docs/a.txt" and the root "/" gives "/a.txt"; otherwise
                    // the parent's Url is used, and a null parent concatenates as empty, giving
                    // "/a.txt".
                    itemInfo.Url = ActionType == ActionType.InventoryAllItems && parentItem == null ? (SourceExplorer.ActiveParent == "/" ? "" : SourceExplorer.ActiveParent) + "/" + itemName : parentItem?.Url + "/" + itemName;
                    // Unlike Url, child AbsoluteUrl values use the source item.Name rather than
                    // the renamed itemName, so they keep the OneDrive names.
                    itemInfo.AbsoluteUrl = ActionType == ActionType.InventoryAllItems && parentItem == null ? (SourceExplorer.ActiveParent == "/" ? "" : SourceExplorer.ActiveParent) + "/" + itemName : parentItem?.AbsoluteUrl + "/" + item.Name;

                    // An item with effective sharing roles or a remote item is marked shared and
                    // keeps its parent's drive id for later requests.
                    if (item.Shared?.effectiveRoles != null || item.RemoteItem != null)
                    {
                        item.IsSharedItem = true;
                        itemInfo.IsSharedItem = true;
                        itemInfo.SharedDriveId = item.Parent.DriveId;

                        //if shared item is a folder, ensure to handle it as a shared folder
                        if (item.RemoteItem != null)
                        {
                            // Copying the remote item's FileType makes a shared folder, whose
                            // FileType is null, go down the folder branch below.
                            item.FileType = item.RemoteItem.FileType;
                        }
                    }

                    if (item.FileType != null)
                    {
                        itemInfo.Type = SharePointSiteObject.File;
                        itemInfo.Size = item.Size;
                        itemInfo.Modified = item.fileSystemInfo.lastModifiedDateTime;
                        ItemsHierarchy.Add(itemInfo);
                    }
                    else
                    {
                        itemInfo.Size = item.Size;

                        // The computed paths are written back to the OneDrive item because child
                        // items build their paths from their parent's Url and AbsoluteUrl.
                        item.Url = itemInfo.Url;
                        item.AbsoluteUrl = itemInfo.AbsoluteUrl;

                        itemInfo.Type = SharePointSiteObject.Folder;
                        item.TurboId = itemId;
                        itemInfo.Modified = item.fileSystemInfo.lastModifiedDateTime;
                        if (item.FolderType != null)
                            itemInfo.ItemsCount = item.FolderType.ChildCount;
                        ItemsHierarchy.Add(itemInfo);

                        // Children are fetched when the folder reports a child count above zero or
                        // reports no folder facet, so a folder with ChildCount 0 is never queried.
                        if (itemInfo.ItemsCount > 0 || item.FolderType == null)
                        {
                            // The listing runs on the thread pool and its Items are walked with
                            // this folder as parent.
                            OneDriveRootObject resources = await Task.Run(() => _oneDriveService.GetFolderItemsAsync(item, false));

                            await CreateFileFolderHierarchy(resources.Items, item);
                        }
                    }



                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so the run ends; any other error only skips this
                    // item, and for a folder also its subtree, while the loop goes on.
                    throw;
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex, "");
                }
            }
        }
        #endregion

        #region Message Handling

        public void Handle(CloseDialogMessage message)
        {
            // The else-if chain belongs to the inner DialogType test, so all branches sit under
            // the ViewModelId check.
            if (message != null && message.ViewModelId == ViewModelId)
                if (message.DialogType == typeof(AddConnectionDialogViewModel))
                    AddConnectionDialogVisibility = Visibility.Collapsed;
                else if (message.DialogType == typeof(MigrationCompleteDialogViewModel))
                {
                    // Closing the completion dialog clears the finished report and the
                    // cancellation flag so the next run starts fresh.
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

        public void Handle(FetchListItemsMessage message)
        {
            // Only requests from the right-hand explorer of this screen open a list here.
            if ((message != null) && message.ViewModelId == ViewModelId && message.ExplorerPosition == ExplorerPosition.Right)
            {
                // The items explorer is built from the target connection and the site address
                // carried in the message.
                TargetItemsExplorer = new ListItemExplorerViewModel(MigrationBaseFactory, EventAggregator, SPContentFactory.Invoke(TargetExplorer.Connection, message.CurrentSiteUrl, MigrationBaseFactory), message.List, ExplorerPosition.Right, ViewModelId);

                TargetItemsExplorer.PropertyChanged += TargetItemsExplorer_PropertyChanged;
                // Collapsing the resource tree enables CanShowPropertyTemplateDialog, and
                // disabling the destination connection prevents a switch while a list is open.
                TargetExplorerVisibility = Visibility.Collapsed;
                IsDestConnectionEnabled = false;
            }
        }

        public void Handle(SwitchToResourceExplorerMessage message)
        {
            if (ViewModelId == message.ViewModelId && message.ExplorerPosition == ExplorerPosition.Right)
            {
                // Restores the site and list tree and lets the destination connection be changed
                // again.
                TargetExplorerVisibility = Visibility.Visible;
                IsDestConnectionEnabled = true;
                // The items pane gives way to the sites and lists, so another list can be opened.
                TargetItemsExplorer = null;
            }
        }

        public override void Handle(Messages.DraggedMessage message)
        {
            // Dropping a list starts the default copy only when all conditions of
            // CanShowPropertyTemplateDialog hold.
            if (ViewModelId == message.ViewModelId && message.SharePointSiteObject == SharePointSiteObject.List && CanShowPropertyTemplateDialog)
                ShowPropertyTemplateDialog();
        }

        public void Handle(Messages.BrowserVisibilityMessage message)
        {
            if(message.ViewModelId == this.ViewModelId)
            {
                // Once the OneDrive explorer is shown, browser visibility is left alone; a message
                // matching the current state changes nothing.
                if ((this.ODExplorerVisibility == Visibility.Visible) || (this.WebBrowserVisibility == message.WebBrowserVisibility))
                    return;

                if (message.WebBrowserVisibility == Visibility.Collapsed)
                {
                    this.WebBrowserVisibility = Visibility.Collapsed;
                }
                else if (message.WebBrowserVisibility == Visibility.Visible && this.WebBrowserVisibility == Visibility.Collapsed)
                {
                    this.WebBrowserVisibility = Visibility.Visible;
                }

            }
        }

        public void Handle(Messages.StartPostCheckMigrationMessage message)
        {
            if (this.ViewModelId != message.ViewModelId)
                return;

            // Clears the completion state as closing the completion dialog does, then opens the
            // template dialog for post-migration checks.
            this.IsCancellationInProgress = false;
            this.MigrationConfig.Report = null;
            MigrationCompleteDialogVisibility = Visibility.Collapsed;

            this.IsAutoPostMigration = true;
            this.ShowPropertyTemplateDialog(ActionType.PostMigrationChecks);
            // ShowPropertyTemplateDialog is async void and returns at its first await, so
            // IsAutoPostMigration is true only until the low-disk check first yields.
            this.IsAutoPostMigration = false;
        }

        #endregion
        #endregion
    }
}
