/*
 * Backs the update dialog with a VersionInfo and offers two actions. NavigateTo opens its HelpUrl.
 * DownloadExe fetches the installer from DownloadUrl, saves it under the temp folder, starts it
 * and closes the dialog. IsDownload and DownloadFailedMsg report progress and errors to the view.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.SKModels.Deployment;
using Cyrenex.SPMigrator.WPF.App.MetroDialogManager;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.UpdateWindow
{
    public class UpdateWindowViewModel : MetroDialogViewModel
    {
        public UpdateWindowViewModel(VersionInfo versionInfo)
        {
            VersionInfo = versionInfo;
        }
        public VersionInfo VersionInfo
        {
            get { return versionInfo; }
            set
            {
                versionInfo = value;
                NotifyOfPropertyChange(() => VersionInfo);
            }
        }
        public bool IsDownload
        {
            get { return isDownload; }
            set
            {
                isDownload = value;
                NotifyOfPropertyChange(() => IsDownload);
            }
        }

        public string DownloadFailedMsg
        {
            get {return downloadFailedMsg; }
            set { downloadFailedMsg = value;
                NotifyOfPropertyChange(() => DownloadFailedMsg);
            }
        }

        public void NavigateTo(EventArgs e)
        {

            Process.Start(VersionInfo.HelpUrl);
        }
        /// <summary>
        /// IsDownload goes true before any work so the view can show progress. A failure at any
        /// step, from folder creation to starting the installer, lands in the catch, which resets
        /// IsDownload and fills DownloadFailedMsg.
        /// </summary>
        public async void DownloadExe()
        {
            try
            {


                IsDownload = true;
                var storagePath = Path.Combine(Path.GetTempPath(), Constant.StoragePath);
                if (!Directory.Exists(storagePath))
                {
                    Directory.CreateDirectory(storagePath);
                }
                // A new GUID name on each run keeps downloads from overwriting each other, giving
                // storagePath\<guid>.exe.
                var fileName = Path.Combine(storagePath, Guid.NewGuid().ToString() + ".exe");
                byte[] data = null;
                using (var client = new WebClient())
                {
                    // DownloadData blocks, so it runs on a thread-pool task while the UI thread
                    // awaits it.
                    await System.Threading.Tasks.Task.Run(() => data = client.DownloadData(new Uri(VersionInfo.DownloadUrl)));
                    if (data != null)
                    {
                        File.WriteAllBytes(fileName, data);
                        var installer = Process.Start(fileName);
                        // The inherited Close dismisses the dialog once the installer process has
                        // been started.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                IsDownload = false;
                DownloadFailedMsg = "Error:\n" + SKHelper.GetExceptionMessage(ex);
            }
            finally
            {
                isDownload = false;
            }
        }

        private VersionInfo versionInfo;
        private bool isDownload;
        private string downloadFailedMsg;
    }
}
