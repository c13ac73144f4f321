/*
 * Dialog view model that holds a collection of Security Manager errors for the view to show. It
 * sets a fixed popup height and runs the popup measurement step when created. On close, it swaps
 * the migration config's shared error bag for an empty one before the base close runs.
 */
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.SecurityManager.Dialogs.ErrorMessageDialog
{
    public class ErrorMessageDialogViewModel : WPF.App.Dialogs.DialogBase
    {
        private BindableCollection<SKModels.SecurityManager.SMError> smErrors;

        /// <summary>
        /// Setting this raises no property change notification.
        /// </summary>
        public BindableCollection<SKModels.SecurityManager.SMError> SMErrors
        {
            get
            {
                return this.smErrors;
            }

            set
            {
                this.smErrors = value;
            }
        }

        public ErrorMessageDialogViewModel(IEventAggregator eventAggregator)
        {
            this.EventAggregator = eventAggregator;
            this.PopupHeight = 850;
            this.FetchResolutionsAndSetPopupMeasuremnets();
        }

        public override void Close()
        {
            // The error bag is reset only when a migration config is attached. Without one, close
            // goes straight to the base.
            if (this.MigrationConfig != null)
            {
                this.MigrationConfig.SmErrors = null;
                // A new empty ConcurrentBag replaces the old one, so errors gathered so far are
                // dropped after the dialog closes.
                this.MigrationConfig.SmErrors = new System.Collections.Concurrent.ConcurrentBag<SKModels.SecurityManager.SMError>();
            }

            base.Close();
        }
    }
}
