/*
 * Backs a settings screen that lists mail alerts, loading them from an alert manager into a
 * bindable collection and keeping HasItems in step with its count. Adding or editing goes through
 * a modal alert dialog, deleting asks for confirmation first, and status toggling flips IsActive
 * and persists it. GetMigrationAlerts must run before the other actions, because they use
 * MigrationAlerts, which starts null.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Templates;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Dialogs.AlertMessageDialog;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Settings
{
    public class MigrationAlertsViewModel : Screen
    {
        private IAlertManager alertManager { get; set; }
        private BindableCollection<Alert> migrationAlerts;
        public AlertMessageDialogViewModel AlertMessageDialogViewModel { get; set; }
        public BindableCollection<Alert> MigrationAlerts
        {
            get { return migrationAlerts; }
            set
            {
                migrationAlerts = value;
                NotifyOfPropertyChange(() => MigrationAlerts);
            }
        }
        private bool hasItems;
        public bool HasItems
        {
            get { return hasItems; }
            set
            {
                hasItems = value;
                NotifyOfPropertyChange(() => HasItems);
            }
        }

        private IMetroDialogManager DialogManager { get; set; }
        private MigrationConfigPackage MigrationConfig { get; set; }

        public MigrationAlertsViewModel(IMetroDialogManager dialogManager, MigrationConfigPackage migrationConfig)
        {
            // The alert manager comes from the IoC container, while the dialog manager and config
            // are passed in.
            this.alertManager = IoC.Get<IAlertManager>();
            this.DialogManager = dialogManager;
            this.MigrationConfig = migrationConfig;
        }

        public void GetMigrationAlerts()
        {
            // Replaces the whole collection, so bound views get the new instance through change
            // notification.
            MigrationAlerts = new BindableCollection<Alert>(alertManager.GetAllAlerts());
            HasItems = MigrationAlerts.Count > 0;
        }

        public async void ConfigureMailAlert(Alert alert)
        {
            if (alert != null)
                AlertMessageDialogViewModel = new AlertMessageDialogViewModel(alert, MigrationConfig);
            else
                AlertMessageDialogViewModel = new AlertMessageDialogViewModel(MigrationConfig);

            var result = await DialogManager.ShowModalPopup(AlertMessageDialogViewModel, this);
            if (result == MetroDialogResult.Ok)
            {
                // When the dialog reports a RuleId, the alert with that ID is deleted through the
                // manager and the returned value is taken out of the list.
                if (AlertMessageDialogViewModel.RuleId != null)
                    MigrationAlerts.Remove(alertManager.DeleteAlert(MigrationAlerts.FirstOrDefault(t => t.ID == AlertMessageDialogViewModel.RuleId)));

                alertManager = IoC.Get<IAlertManager>();
                // An edit never updates in place: a new record with a fresh GUID ID is saved, and
                // it starts active.
                var alertStore = new Alert()
                {
                    ID = System.Guid.NewGuid().ToString(),
                    ToAddress = AlertMessageDialogViewModel.ToAddress,
                    CCAddress = AlertMessageDialogViewModel.CCAddress,
                    Modules = AlertMessageDialogViewModel.Modules,
                    Status = AlertMessageDialogViewModel.Status,
                    MigrationTypes = AlertMessageDialogViewModel.MigrationModules.ToList()
                };
                alertStore.IsActive = true;
                alertManager.SaveAlert(alertStore);
                // Drops the edited entry by its ID; if it was already removed above,
                // FirstOrDefault yields null and nothing is removed.
                if (alert != null)
                    MigrationAlerts.Remove(MigrationAlerts.FirstOrDefault(a => a.ID == alert.ID));
                MigrationAlerts.Add(alertStore);
                HasItems = MigrationAlerts.Count > 0;
            }
        }
        public async void DeleteAlert(Alert alert)
        {
            var result = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, SKConstant.DeleteConfirmMessage, 80), this);
            if (result == MetroDialogResult.Ok)
            {
                alertManager.DeleteAlert(alert);
                MigrationAlerts.Remove(alert);
                HasItems = MigrationAlerts.Count > 0;
            }
        }

        public void ChangeAlertStatus(Alert alert)
        {
            // The passed alert is flipped before it is persisted; the next lines copy the value
            // onto the list entry with the same ID, so such an entry must exist.
            alert.IsActive = !alert.IsActive;
            alertManager.ChangeAlertStatus(alert);
            MigrationAlerts.FirstOrDefault(a => a.ID == alert.ID).IsActive = alert.IsActive;
            // Refresh tells bound views to re-read the items, so the changed IsActive value is
            // shown.
            MigrationAlerts.Refresh();
        }
    }
}
