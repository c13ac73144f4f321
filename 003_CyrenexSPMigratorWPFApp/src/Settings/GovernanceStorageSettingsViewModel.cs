using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.WPF.App.Settings
{
    /// <summary>
    /// Where governance keeps what its data-collection jobs gather: the local database in a folder
    /// of this machine (SKConstant.GovernanceStoragePath; empty: the program's folder under AppData),
    /// or the table storage (SKConstant.IsLogAnalytics).
    /// </summary>
    public class GovernanceStorageSettingsViewModel : PropertyChangedBase
    {
        private bool _isLocalDBChecked = !SKConstant.IsLogAnalytics;
        private string _storagePath = SKConstant.GovernanceStoragePath;
        private string _errorMessage;

        /// <summary>The run whose logger records failures.</summary>
        public GovernanceConfigPackage Config { get; set; }

        public bool IsLocalDBChecked
        {
            get => _isLocalDBChecked;
            set
            {
                _isLocalDBChecked = value;
                NotifyOfPropertyChange(() => IsLocalDBChecked);
                NotifyOfPropertyChange(() => IsCloudStorageChecked);
            }
        }

        public bool IsCloudStorageChecked
        {
            get => !_isLocalDBChecked;
            set => IsLocalDBChecked = !value;
        }

        public string StoragePath
        {
            get => _storagePath;
            set { _storagePath = value; NotifyOfPropertyChange(() => StoragePath); }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set { _errorMessage = value; NotifyOfPropertyChange(() => ErrorMessage); }
        }

        /// <summary>Picks the folder of the local database.</summary>
        public void BrowserDirectory()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = StoragePath ?? string.Empty })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    StoragePath = dialog.SelectedPath;
            }
        }

        /// <summary>Applies the choice (the folder is made when missing); the popup is not asked for again.</summary>
        public Task SaveAsync()
        {
            try
            {
                if (IsLocalDBChecked && !string.IsNullOrEmpty(StoragePath))
                    Directory.CreateDirectory(StoragePath);
                SKConstant.GovernanceStoragePath = IsLocalDBChecked ? StoragePath ?? string.Empty : SKConstant.GovernanceStoragePath;
                SKConstant.IsLogAnalytics = !IsLocalDBChecked;
                SKConstant.ShowGovernanceSettingsPopup = false;
                ErrorMessage = null;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Config?.Logger?.LogException(ex, "");
            }
            return Task.CompletedTask;
        }
    }
}
