using Autofac;
using Cyrenex.SPMigrator.Services.Deployment;
using Cyrenex.SPMigrator.WPF.App.Dialogs.AppCloseDialog;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using Cyrenex.SPMigrator.WPF.App.UpdateWindow;
using System;
using System.ComponentModel;
using System.Windows;

namespace Cyrenex.SPMigrator.WPF.App
{
    /// <summary>
    /// What the main window does besides the shell: at its start the program asks the update
    /// server for a newer release and offers it (UpdateWindowViewModel); when it closes, the close
    /// dialog asks first, unless the user chose not to be asked again.
    /// </summary>
    public partial class AppBootstrapper
    {
        private bool closeConfirmed;

        private void JoinMainWindow()
        {
            var mainWindow = Application?.MainWindow;
            if (mainWindow != null)
                mainWindow.Closing += OnMainWindowClosing;
            CheckForUpdate();
        }

        private async void CheckForUpdate()
        {
            try
            {
                var newVersion = await _container.Resolve<IUpdateService>().GetNewVersionAsync();
                if (newVersion != null)
                    await _container.Resolve<IMetroDialogManager>().ShowMetroDialog(new UpdateWindowViewModel(newVersion));
            }
            catch (Exception ex)
            {
                Services.MigratorClientContext.Current.CyrenexBaseConfig.Logger.LogException(ex, "[CheckForUpdate]");
            }
        }

        private async void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            if (closeConfirmed)
                return;

            // The window stays open while the dialog asks; it is closed again once the user agrees.
            e.Cancel = true;
            var dialog = new AppCloseDialogViewModel();
            await dialog.GetSettings();
            if (!dialog.Settings.DontAskOnClose
                && await _container.Resolve<IMetroDialogManager>().ShowMetroDialog(dialog) != MetroDialogResult.Ok)
                return;

            closeConfirmed = true;
            ((Window)sender).Close();
        }
    }
}
