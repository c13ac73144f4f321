using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.MigrationHistory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.Helper.Logger;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.Reporting;
using System;
using System.Diagnostics;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Common.ViewModels
{
    /// <summary>
    /// Tab host of a migration section (Migrate, Teams): the home tab first, then a tab for each
    /// migration the user opens. It answers the section-wide messages: navigation, licence state,
    /// opening a stored session and the browser.
    /// </summary>
    public class BaseMigrationItemsViewModel : BaseItemsViewModel,
        IHandle<NavigateToMessage>, IHandle<LicenseExpiredMessage>, IHandle<MigrationSessionReport>,
        IHandle<OpenCyrenexBroswerMessage>, IHandle<ShowLicenseDialogMessage>
    {
        public BaseMigrationItemsViewModel(IEventAggregator eventAggregator, IMigrationHistoryManager migrationHistoryManager, IMetroDialogManager dialogManager)
            : base(eventAggregator, dialogManager)
        {
            MigrationHistoryManager = migrationHistoryManager;
            DisplayName = "Home";
        }

        public IMigrationHistoryManager MigrationHistoryManager { get; }

        /// <summary>The section this host serves; the derived host sets it.</summary>
        public ModuleType ModuleType { get; set; }

        /// <summary>
        /// The tab that sent the message: the item whose ViewModelId is the message's. The tabs are
        /// screens of different kinds, each with its own ViewModelId, so it is read by name.
        /// </summary>
        public IScreen GetDeActivateItem(MessageBase message)
        {
            if (message == null)
                return null;
            return Items.FirstOrDefault(item => ViewModelIdOf(item) == message.ViewModelId);
        }

        /// <summary>
        /// Shows a stored session: the open tab that shows it (its current session or report has this
        /// id) is activated; otherwise a report tab for the session is opened and read from the store.
        /// </summary>
        public async void AddItemPreMigrationSessionDetails(MigrationSessionReport report)
        {
            if (report == null)
                return;
            var open = Items.FirstOrDefault(item => SessionIdOf(item) == report.Id)
                ?? Items.OfType<MigrationSessionDetailsViewModel>().FirstOrDefault(d => d.SessionId == report.Id);
            if (open != null)
            {
                ActivateItem(open);
                return;
            }
            var details = new MigrationSessionDetailsViewModel(MigrationHistoryManager, EventAggregator)
            {
                SessionId = report.Id,
                IsTurbo = report.IsTurboMode,
                MigrationSessionReport = report,
                DisplayName = ModelHelper.PrepareMigrationType(report.Module).Name ?? report.Module.ToString()
            };
            ActivateItem(details);
            try
            {
                await details.PopulateSessionDetailsAsync();
            }
            catch (Exception ex)
            {
                SKLogger.Log(ex, "The session report could not be read.");
            }
        }

        public void Handle(NavigateToMessage message)
        {
            // Home and Settings both bring back the first tab, the home page.
            if (message != null && Items.Count > 0)
                ActivateItem(Items.First());
        }

        public void Handle(LicenseExpiredMessage message)
        {
            // An expired or exhausted licence sends the user to the home tab, whose entries the
            // licence switches off; running tabs stay open so their migrations can finish.
            if (message != null && (message.IsExpired || message.IsLimitExceeded) && Items.Count > 0)
                ActivateItem(Items.First());
        }

        public void Handle(ShowLicenseDialogMessage message)
        {
            if (Items.Count > 0)
                ActivateItem(Items.First());
        }

        public void Handle(MigrationSessionReport message)
        {
            AddItemPreMigrationSessionDetails(message);
        }

        /// <summary>Opens the page in the user's browser; an empty or invalid address is ignored.</summary>
        public void Handle(OpenCyrenexBroswerMessage message)
        {
            if (string.IsNullOrWhiteSpace(message?.Url) || !Uri.TryCreate(message.Url, UriKind.Absolute, out var uri))
                return;
            try
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception)
            {
                // No browser to hand the page to: nothing is opened.
            }
        }

        private static Guid? ViewModelIdOf(object item)
        {
            return item?.GetType().GetProperty("ViewModelId")?.GetValue(item) as Guid?;
        }

        private static Guid? SessionIdOf(object item)
        {
            return (item?.GetType().GetProperty("CurrentMigrationSession")?.GetValue(item) as MigrationReport)?.Id;
        }
    }
}
