/*
 * Backs the governance storage settings dialog by wrapping a GovernanceStorageSettingsViewModel
 * taken from the IoC container. The constructor preselects the local database option, gives the
 * wrapped view model the passed configuration and records whether the license is a trial. Browse
 * and save requests are forwarded to the wrapped view model, and a completed save closes the
 * dialog through Proceed.
 */
using Caliburn.Micro;
using Cyrenex.SKGovernance.Services.Factory;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.Services;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Governance.Messages;
using Cyrenex.SPMigrator.WPF.App.Helper;
using Cyrenex.SPMigrator.WPF.App.Settings;
using System;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App.Governance.Dialogs
{
    public class SettingsDialogViewModel : DialogBase
    {
        #region Declarations and Properties

        private GovernanceStorageSettingsViewModel governanceStorageSettingsViewModel;
        public GovernanceStorageSettingsViewModel GovernanceStorageSettingsViewModel
        {
            get { return governanceStorageSettingsViewModel; }
            set
            {
                governanceStorageSettingsViewModel = value;
                NotifyOfPropertyChange(() => GovernanceStorageSettingsViewModel);
            }
        }

        private bool isTrail;

        public bool IsTrail
        {
            get { return isTrail; }
            set { isTrail = value; NotifyOfPropertyChange(() => IsTrail); }
        }

        #endregion

        #region Constructor

        public SettingsDialogViewModel(IEventAggregator eventAggregator, IGovernanceBaseFactory governanceBaseFactory, GovernanceConfigPackage cyrenexBaseConfig)
        {
            // IoC.Get resolves the instance from Caliburn.Micro's container; whether it is shared
            // or new depends on its registration, and the settings below are applied to whatever
            // instance comes back.
            GovernanceStorageSettingsViewModel = IoC.Get<GovernanceStorageSettingsViewModel>();
            GovernanceStorageSettingsViewModel.IsLocalDBChecked = true;
            GovernanceStorageSettingsViewModel.Config = cyrenexBaseConfig;

            // The trial flag is read once here, so later license changes do not update IsTrail.
            IsTrail = MigratorClientContext.Current.LicenseInfo.IsTrial;
        }

        #endregion

        #region Methods       

        public void BrowserDirectory()
        {
            GovernanceStorageSettingsViewModel.BrowserDirectory();
        }

        /// <summary>
        /// Proceed runs only after the save completes. If SaveAsync throws, Proceed is skipped, and
        /// because this method is async void the exception goes to the UI synchronization context
        /// rather than to a caller.
        /// </summary>
        public async void SaveAsync()
        {            
            await GovernanceStorageSettingsViewModel.SaveAsync();
            Proceed(null, null);
        }


        #endregion
    }
}
