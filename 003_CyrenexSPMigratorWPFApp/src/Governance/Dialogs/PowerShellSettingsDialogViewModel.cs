/*
 * Holds a start date and an end date for a PowerShell settings dialog and closes the dialog
 * through Proceed when saved; both setters raise change notifications for the bound controls.
 */
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using System;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    public class PowerShellSettingsDialogViewModel : DialogBase
    {
        #region Declarations and Properties

        private DateTime startDate;
        private DateTime endDate;

        public DateTime StartDate
        {
            get { return startDate; }
            set
            {
                startDate = value;
                NotifyOfPropertyChange(() => StartDate);
            }
        }

        public DateTime EndDate
        {
            get { return endDate; }
            set
            {
                endDate = value;
                NotifyOfPropertyChange(() => EndDate);
            }
        }

        #endregion

        public PowerShellSettingsDialogViewModel()
        {
            // Both dates are set to the same DateTime.Now value, so start and end read the same
            // instant until they are edited.
            StartDate = EndDate = DateTime.Now;
        }

        #region Methods        

        public void Save()
        {
            // Proceed, inherited from DialogBase, receives nulls; the chosen dates stay on
            // StartDate and EndDate rather than being passed.
            Proceed(null, null);
        }

        #endregion
    }
}
