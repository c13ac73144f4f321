/*
 * Hosts the governance home screen. It offers a connection dropdown for picking a SharePoint
 * connection and a start action that publishes a StartGovernanceMessage, and it handles licensing
 * through event-aggregator messages. The two Handle methods build, replace or discard
 * LicenseDialog and set the shared MigratorClientContext.Current.IsLicenseExpired flag.
 * StartManage reads that flag to decide whether to show the dialog instead of starting. Picking a
 * SharePoint 2007 connection is undone at once and answered with a warning popup, and
 * InsertRecords separately produces a large in-memory list of sample audit report rows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Cyrenex.SPMigrator.WPF.App.Common.ViewModels;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Connections;
using Autofac;
using MahApps.Metro.Controls.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Controls.ConnectionDropdown;
using Helper = Cyrenex.SPMigrator.Helper.Common;
using System.Windows.Controls;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.SKModels.Governance;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using DocumentFormat.OpenXml.Spreadsheet;
using Cyrenex.SPMigrator.Services.Factory;
using DocumentFormat.OpenXml.Presentation;
using Cyrenex.SPMigrator.WPF.App.Controls;
using DocumentFormat.OpenXml.Office2010.Excel;
using Cyrenex.SPMigrator.Services.Registration;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.WPF.App.Licensing.ActivateLicenseDialog;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.WPF.App.Governance
{
    public class HomeViewModel : BaseHomeViewModel, IHandle<ShowLicenseDialogMessage>, IHandle<LicenseExpiredMessage>
    {
        /// <summary>
        /// Resolved in the constructor and handed to every ActivateLicenseDialogViewModel this
        /// class creates.
        /// </summary>
        private ILicensingService LicensingService { get; set; }

        /// <summary>
        /// True while the SharePoint 2007 warning popup is awaited, so another such selection
        /// during that time clears the connection without stacking a second popup.
        /// </summary>
        private bool _isPopupOpened;
        /// <summary>
        /// Set after StartManage shows the license dialog once; from then on StartManage skips the
        /// dialog and goes on to publish, even if the license is still flagged expired.
        /// </summary>
        public bool IsLicensePopupShowed { get; set; }

        /// <summary>
        /// Built by the Handle methods; stays null until a license message arrives and is reset to
        /// null when a message reports the license usable again.
        /// </summary>
        private ActivateLicenseDialogViewModel LicenseDialog { get; set; }

        public HomeViewModel(ILifetimeScope scope, IEventAggregator eventAggregator, IConnectionManager connectionsManager, ITemporaryConnectionManager temporaryConnectionManager,
            IMetroDialogManager dialogManager) : base(scope, eventAggregator, connectionsManager, temporaryConnectionManager, dialogManager, true)
        {
            // The dropdown lists connections from ConnectionLocator.Source and is tied to this
            // screen through ViewModelId.
            ConnectionExplorer = new WPF.App.Controls.ConnectionDropdown.ConnectionDropdownViewModel(connectionsManager, ConnectionLocator.Source, eventAggregator, ViewModelId, "Select connection");
            ConnectionExplorer.ConnectionSelected += ConnectionSelected;
            // The licensing service gets the current migration configuration right after it is
            // resolved, before any dialog uses it.
            LicensingService = this.GetInstance<ILicensingService>();
            LicensingService.MigrationConfig = MigratorClientContext.Current.MigrationConfig;
        }

        private async void ConnectionSelected(object sender, EventArgs e)
        {
            // The null-conditional check means an empty selection never matches, so only a chosen
            // SP2007 connection is rejected.
            if (ConnectionExplorer.Connection?.SPVersion == SharePointVersion.SP2007)
            {
                ConnectionExplorer.ClearConnection();

                if (!_isPopupOpened)
                {
                    _isPopupOpened = true;
                    // Awaiting keeps the guard set until the user dismisses the Ok-only warning;
                    // the flag is then cleared so a later SP2007 selection warns again.
                    await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(Constant.Warning, "", Constant.Ok, DialogButtons.Ok, 80, true), this);
                    _isPopupOpened = false;
                    return;
                }
            }
        }

        public async void StartManage()
        {
            // The expired branch returns without publishing, so the first start attempt after
            // expiry only shows the dialog; the dialog's result is not inspected.
            if (MigratorClientContext.Current.IsLicenseExpired && !IsLicensePopupShowed)
            {
                var result = await DialogManager.ShowModalPopup(LicenseDialog, this);
                IsLicensePopupShowed = true;
                return;
            }

            // With no connection selected nothing is published and the call has no effect.
            if (ConnectionExplorer.Connection != null)
                EventAggregator.PublishOnCurrentThread(new StartGovernanceMessage()
                {
                    Connection = ConnectionExplorer.Connection
                });
        }
        public async void GetStarted()
        {
            try
            {
                // getItems runs on a thread-pool thread through Task.Run, and any exception it
                // throws is caught here so it never reaches the async void caller.
                await Task.Run(() => getItems());
            }
            catch (Exception)
            {
            }
        }

        private async Task getItems()
        {
        }

        /// <summary>
        /// Creates one million AuditDetailedOnlineReport entries in one list, each with fresh GUIDs
        /// for its identifiers and index-based names, e.g. Web5, List5 and MY_File5 for i = 5.
        /// </summary>
        public List<AuditDetailedOnlineReport> InsertRecords()
        {
            List<AuditDetailedOnlineReport> result = new List<AuditDetailedOnlineReport>();
            for (int i = 0; i < 1000000; i++)
            {
                AuditDetailedOnlineReport audit = new AuditDetailedOnlineReport();
                audit.CreationTime = DateTime.Now;
                audit.Id = Guid.NewGuid().ToString();
                audit.Operation = "AddedToGroup";
                audit.OrganizationId = Guid.NewGuid().ToString();
                audit.RecordType = i.ToString();
                audit.UserKey = "i:0h.f|membership|100320 " + i.ToString() + " sampleuser@mail.example";
                audit.UserType = "0";
                audit.UserTypeName = "User";
                audit.Version = 1.ToString();
                audit.Workload = "SharePoint";
                audit.ClientIP = "203.0.113.10";
                audit.ObjectId = $"https://demotenant.example/test";
                audit.SiteUrl = $"https://demotenant.example/test";
                audit.UserType = $"admin@demotenant.example";
                audit.TargetExtUserName = $"admin@demotenant.example";
                audit.TargetUserOrGroupName = $"admin@demotenant.example";
                audit.UserSharedWith = $"admin@demotenant.example";
                audit.UniqueSharingId = Guid.NewGuid().ToString();
                audit.CorrelationId = Guid.NewGuid().ToString();
                audit.EventSource = "Sharepoint";

                audit.ItemName = $"Web{i}";
                audit.ItemType = "web";
                audit.Site = Guid.NewGuid().ToString();
                audit.UserAgent = $"ISV|Microsoft";
                audit.WebId = Guid.NewGuid().ToString();
                audit.ListId = Guid.NewGuid().ToString();
                audit.ListItemUniqueId = Guid.NewGuid().ToString();
                audit.ListName = $"List{i}";

                audit.SourceFileExtension = ".txt";
                audit.DestinationFileExtension = ".txt";
                audit.SourceFileName = $"MY_Source_File{i}";
                audit.DestinationFileName = $"MY_File{i}";
                audit.SourceRelativeUrl = $"https://demotenant.example/test/MY_Source_File{i}.txt)";
                audit.DestinationRelativeUrl = $"https://demotenant.example/test/MY_File{i}.txt)";

                audit.EventData = $"EventData{i}";
                // Alternates the result flag: even indices such as 0 and 2 get true, odd ones get
                // false.
                audit.ResultStatus = (i % 2) == 0;
                audit.Detail = $"Detail{i}";

                result.Add(audit);
            }
            return result;
        }

        /// <summary>
        /// Replaces any existing LicenseDialog with a new one whose display flags and expired texts
        /// are copied from the dialog carried by the message, and flags the license as expired for
        /// StartManage.
        /// </summary>
        public void Handle(ShowLicenseDialogMessage message)
        {
            MigratorClientContext.Current.IsLicenseExpired = true;

            var otherDialog = message.Dialog;
            LicenseDialog = new ActivateLicenseDialogViewModel(LicensingService)
            {
                ShowLicense = otherDialog.ShowLicense,
                ShowLicenseExpired = otherDialog.ShowLicenseExpired,
                ExpiredTitle = otherDialog.ExpiredTitle,
                ExpiredMessage = otherDialog.ExpiredMessage
            };
        }

        /// <summary>
        /// IsExpired is checked before IsLimitExceeded, so a message with both set gets the
        /// "License Expired" title. In both of those branches an existing LicenseDialog is kept
        /// unchanged, and a new one is built only when none exists.
        /// </summary>
        public void Handle(LicenseExpiredMessage message)
        {
            if (message.IsExpired)
            {
                MigratorClientContext.Current.IsLicenseExpired = true;
                if (LicenseDialog != null) return;
                // Trial licenses get the trial expiry text; a missing LicenseInfo counts as
                // non-trial because the null-conditional comparison with true yields false.
                LicenseDialog = new ActivateLicenseDialogViewModel(LicensingService)
                {
                    ShowLicenseExpired = true,
                    ExpiredTitle = "License Expired",
                    ExpiredMessage = MigratorClientContext.Current.LicenseInfo?.IsTrial == true ? SKConstant.TrailLicenseExpiredMessage : SKConstant.LicenseExpiredMessage,
                };
            }
            else if (message.IsLimitExceeded)
            {
                MigratorClientContext.Current.IsLicenseExpired = true;
                if (LicenseDialog != null) return;
                LicenseDialog = new ActivateLicenseDialogViewModel(LicensingService)
                {
                    ShowLicenseExpired = true,
                    ExpiredTitle = "Data Limit Exceeded",
                    ExpiredMessage = SKConstant.DataUsageExceededMessage,
                };
            }
            else
            {
                // With neither flag set the license counts as usable: the expired flag is cleared,
                // an open dialog is closed unless its activation succeeded, and the reference is
                // dropped so the next expiry message builds a fresh dialog.
                MigratorClientContext.Current.IsLicenseExpired = false;
                if (LicenseDialog != null && !LicenseDialog.ActivationSuccess) LicenseDialog.Close();
                LicenseDialog = null;
            }
        }

    }
}
