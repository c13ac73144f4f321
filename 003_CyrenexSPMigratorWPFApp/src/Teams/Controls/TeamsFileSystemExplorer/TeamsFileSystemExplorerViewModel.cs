/*
 * Drives a local file browser for choosing items to migrate: the root lists drives plus the
 * Desktop and Personal folders, and opening a folder lists its non-hidden, non-system subfolders
 * followed by its files. Each listing is kept twice: _rawResourceList holds the full contents of
 * the folder being shown, while ResourceList is what the view binds to and is swapped for filtered
 * copies during search. Typing is debounced by a 650 ms timer before _rawResourceList is filtered,
 * and CloseSearch restores the full list. Moving up relies on each listed item's Parent, taken
 * from _currentDirectory at listing time. Selection, file details and moving on are reported to
 * other screens through the event aggregator.
 */
using Caliburn.Micro;
using Cyrenex.SPMigrator.Helper.Extensions;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.FileSystem;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Helper.IconHelper;
using Cyrenex.SPMigrator.WPF.App.Messages;
using Cyrenex.SPMigrator.WPF.App.Teams.Messages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Timers;
using Microsoft.Win32;
using ZetaLongPaths;
using Cyrenex.SPMigrator.Helper;

namespace Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsFileSystemExplorer
{
    public class TeamsFileSystemExplorerViewModel : BaseWidgetScreen
    {
        #region Private variables
        private IFileSystemManager _fileSystemManager;
        private IZetaFileSystemManager _zetaFileSystemManager;
        /// <summary>
        /// Either SKConstant.MyComputer while the root is shown, or the opened folder's path after
        /// ToIoPath.
        /// </summary>
        private string activeParent;
        /// <summary>
        /// The folder whose contents are listed; null at the root. RollUp reads its Parent to go
        /// one level up.
        /// </summary>
        private FileInformation _currentDirectory;
        /// <summary>
        /// _rawResourceList is the unfiltered listing that search filters and CloseSearch copies
        /// back; resourceList is the bound, possibly filtered view of it.
        /// </summary>
        private BindableCollection<FileInformation> _rawResourceList, resourceList, selectedResources;
        private FileInformation selectedResource;
        private bool _isContentMigration;
        private bool canEnableNxtBtn = false;
        /// <summary>
        /// Ensures the Elapsed handler is attached only once, on the first keystroke, so a search
        /// never runs twice per tick.
        /// </summary>
        private bool _isFirstTimeSearched = false;
        private Timer delayTimer;
        #endregion
        #region Public Properties

        public string ActiveParent
        {
            get => activeParent; set
            {
                activeParent = value;
                NotifyOfPropertyChange(() => ActiveParent);
                NotifyOfPropertyChange(() => CanRollUp);
            }
        }

        public BindableCollection<FileInformation> ResourceList
        {
            get => resourceList; set
            {
                resourceList = value;
                NotifyOfPropertyChange(() => ResourceList);
            }
        }

        public BindableCollection<FileInformation> SelectedResources
        {
            get => selectedResources; set
            {
                selectedResources = value;
                NotifyOfPropertyChange(() => SelectedResources);
                NotifyOfPropertyChange(() => SelectedResource);
            }
        }

        public FileInformation SelectedResource
        {
            get => selectedResource; set
            {
                selectedResource = value;
                NotifyOfPropertyChange(() => SelectedResource);
            }
        }

        public bool CanRollUp
        {
            // Compares against the literal text, not SKConstant.MyComputer as RollUp and
            // GetRootDirectory do.
            get => ActiveParent != "My Computer";
        }

        public bool CanEnableNxtBtn
        {
            get => canEnableNxtBtn; set
            {
                canEnableNxtBtn = value;
                NotifyOfPropertyChange(() => CanEnableNxtBtn);
            }
        }

        public List<FileInformation> SubFolders
        {
            get;
            set;
        }
        #endregion


        public TeamsFileSystemExplorerViewModel(IMigrationBaseFactory migrationBaseFactory, IEventAggregator eventAggregator, Guid parentVmId, int nextScreenNumber, bool isContentMigration)
            : base(eventAggregator, migrationBaseFactory, parentVmId)
        {
            this.NextScreenNumber = nextScreenNumber;
            this._isContentMigration = isContentMigration;
            // _rawResourceList and SelectedResources start as the same collection instance;
            // GetRootDirectory later points _rawResourceList elsewhere.
            this._rawResourceList = this.SelectedResources = new BindableCollection<FileInformation>();
            _zetaFileSystemManager = IoC.Get<IZetaFileSystemManager>();
            _fileSystemManager = IoC.Get<IFileSystemManager>();
            SubFolders = new List<FileInformation>();
            // The timer is created stopped and has no handler yet; SearchTextChanged attaches one
            // and starts it.
            delayTimer = new Timer(650);
        }

        /// <summary>
        /// async void so the root listing can load after the view appears; failures are handled
        /// inside GetRootDirectory.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            await this.GetRootDirectory();
        }

        private string GetMimeType(ZlpFileInfo fileInfo)
        {
            string mimeType = "application/unknown";
            // Looks up the lower-cased extension under HKEY_CLASSES_ROOT, e.g. ".PDF" becomes key
            // ".pdf"; a missing key gives null and the default is kept.
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(fileInfo.Extension.ToLower());

            object contentType = regKey?.GetValue("Content Type");

            if (contentType != null)
                mimeType = contentType.ToString();
            return mimeType;
        }
        /// <summary>
        /// Debounces typing: the search runs 650 ms after the last call. Example: calls at 0 ms and
        /// 200 ms start, then restart, the timer, so the search fires at about 850 ms.
        /// </summary>
        public void SearchTextChanged(string text)
        {
            if (!_isFirstTimeSearched)
            {
                delayTimer.Elapsed += DelayTimer_Elapsed;
                _isFirstTimeSearched = true;
            }
            if (!delayTimer.Enabled)
            {
                delayTimer.Enabled = true;
            }
            else
            {
                // Disabling then enabling restarts the countdown from zero; AutoReset false keeps
                // it to a single tick.
                delayTimer.AutoReset = false;
                delayTimer.Enabled = false;
                delayTimer.Enabled = true;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread because no
        /// SynchronizingObject is set, so SearchResources starts off the UI thread.
        /// </summary>
        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            delayTimer.Enabled = false;
            this.SearchResources();
        }

        public void ClearSearchText()
        {
            if (!string.IsNullOrEmpty(SearchText))
                this.SearchText = string.Empty;
        }

        /// <summary>
        /// Shows the busy indicator for one second, then rebinds a fresh copy of the unfiltered
        /// listing, so ResourceList no longer shares an instance with _rawResourceList.
        /// </summary>
        public async void CloseSearch()
        {
            this.SetBusy(true, "");
            await Task.Delay(1000);
            this.ResourceList = null;
            this.ResourceList = new BindableCollection<FileInformation>(_rawResourceList);
            this.HasItems = this.ResourceList?.Count > 0;
            this.SetBusy(false, "");
        }

        /// <summary>
        /// Matches the lower-cased search text against name, type and the text forms of the created
        /// and modified dates; e.g. "2023" matches any item dated that year as well as names
        /// containing it.
        /// </summary>
        public async void SearchResources()
        {
            try
            {
                SetBusy(true, "");
                // SearchText is lower-cased in place, so the bound text changes too; the
                // comparisons below lower-case each field to match.
                this.SearchText = this.SearchText.ToLower();
                this.ResourceList = null;
                this.ResourceList = await Task.Run(() =>
                {
                    // Any exception, such as a null Type or a null _rawResourceList, lands in the
                    // catch, which clears HasItems and logs.
                    return new BindableCollection<FileInformation>(_rawResourceList.Where(x => x.Name.ToLower().Contains(this.SearchText) || x.Created.ToString().ToLower().Contains(this.SearchText) ||
                x.Modified.ToString().ToLower().Contains(this.SearchText) || x.Type.ToLower().Contains(this.SearchText)));
                });
                this.HasItems = (this.ResourceList?.Count > 0);
            }
            catch (Exception ex)
            {
                this.HasItems = false;
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                this.SetBusy(false, "");
            }
        }
        /// <summary>
        /// Builds the "My Computer" level: drives from the file-system manager, then the Desktop
        /// and Personal folders.
        /// </summary>
        private async Task GetRootDirectory()
        {
            try
            {
                this.SetBusy(true, "");
                this._rawResourceList = this.ResourceList = null;
                this.ResourceList = new BindableCollection<FileInformation>();
                var logicalDrives = await Task.Run(() => _fileSystemManager.GetDrivesInfo());
                _currentDirectory = null;
                foreach (var drive in logicalDrives)
                {
                    FileInformation driveInfo = drive.RetriveFileInfoFromDrives();
                    // Drives reporting a size of "0" are left out of the listing.
                    if (driveInfo.Size != "0")
                        this.ResourceList.Add(driveInfo);
                }

                this.ResourceList.Add(new FileInformation()
                {
                    Name = Environment.SpecialFolder.Desktop.ToString(),
                    Path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    Type = "System Folder",
                    ImageSource = new BitmapImage(new Uri("/Cyrenex.SPMigrator.WPF.App;component/Images/diskdrive.png", UriKind.Relative))
                });
                this.ResourceList.Add(new FileInformation()
                {
                    Name = Environment.SpecialFolder.Personal.ToString(),
                    Path = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Type = "System Folder",
                    ImageSource = new BitmapImage(new Uri("/Cyrenex.SPMigrator.WPF.App;component/Images/diskdrive.png", UriKind.Relative))
                });
                // At the root both fields point to one collection, so searches filter this same
                // list.
                this._rawResourceList = this.ResourceList;
                this.ActiveParent = SKConstant.MyComputer;
                this.HasItems = this.ResourceList?.Count > 0;
            }
            catch (Exception ex)
            {
                this.HasItems = false;
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                this.SetBusy(false, "");
            }
        }

        #region Messages
        /// <summary>
        /// Opens a folder and replaces both lists with its contents. When the path no longer
        /// exists, items typed "Mapped Drive" or "File Folder" send the view back to the root;
        /// other items, such as files, leave the listing unchanged.
        /// </summary>
        public async Task GetSubDirectories(FileInformation obj)
        {
            if (obj == null)
                return;
            string objPath = obj.Path;
            try
            {
                this.SetBusy(true, "");
                var zlpDirectoryInfo = new ZlpDirectoryInfo(obj.Path);
                if (zlpDirectoryInfo.Exists)
                {
                    // Set before listing so PrepareFolders and PrepareFiles stamp this folder as
                    // each new item's Parent.
                    _currentDirectory = obj;
                    ActiveParent = objPath.ToIoPath();
                    List<FileInformation> directoriesAndFiles = await GetAllFilesAndFoldersAsync(objPath);
                    ResourceList = null;
                    _rawResourceList = null;
                    ResourceList = new BindableCollection<FileInformation>(directoriesAndFiles);
                    _rawResourceList = ResourceList;
                    NotifyOfPropertyChange(() => ResourceList);
                    directoriesAndFiles = null;
                }
                else
                {
                    if (obj.Type == "Mapped Drive" || obj.Type == "File Folder")
                        await GetRootDirectory();
                }
                zlpDirectoryInfo = null;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
                ViewExceptionDialog(ex);
                // _currentDirectory is already obj here when listing failed, so this reopens
                // obj.Parent; if that also fails the recursion climbs again until a null Parent
                // reaches the root.
                await RollUp();
            }
            finally
            {
                this.SetBusy(false, "");
                // The old selection belongs to the previous listing, so Next stays off until
                // OnItemSelected runs again.
                this.CanEnableNxtBtn = false;
                this.HasItems = (ResourceList != null && ResourceList?.Count() > 0);
            }
        }

        #endregion

        /// <summary>
        /// Folders come first in the result, then files. Busy is turned off here and again by the
        /// caller's finally.
        /// </summary>
        private async Task<List<FileInformation>> GetAllFilesAndFoldersAsync(string path)
        {
            SetBusy(true, "");
            await Task.Delay(500);
            var directories = await FetchFoldersAsync(path);
            var resultedDirectories = PrepareFolders(directories);
            var files = await FetchFilesAsync(path);
            resultedDirectories.AddRange(PrepareFiles(files));
            SetBusy(false, "");
            return resultedDirectories;
        }

        private async Task<IEnumerable<ZlpDirectoryInfo>> FetchFoldersAsync(string path)
        {
            // A bitwise test drops entries with the Hidden or System attribute; e.g.
            // Directory|Hidden gives a non-zero Hidden bit and is dropped. Where is deferred, so
            // the test runs when PrepareFolders enumerates the result.
            return await Task.Run(() => _zetaFileSystemManager.GetSubdirectories(path).Where(s => ((int)s.Attributes & (int)System.IO.FileAttributes.Hidden) == 0 && ((int)s.Attributes & (int)System.IO.FileAttributes.System) == 0));
        }

        private async Task<IEnumerable<ZlpFileInfo>> FetchFilesAsync(string path)
        {
            return await Task.Run(() => _zetaFileSystemManager.GetFiles(path).Where(s => ((int)s.Attributes & (int)System.IO.FileAttributes.Hidden) == 0 && ((int)s.Attributes & (int)System.IO.FileAttributes.System) == 0));
        }

        private List<FileInformation> PrepareFiles(IEnumerable<ZlpFileInfo> files)
        {
            var fileInfos = new List<FileInformation>();
            foreach (var fileInfo in files)
            {
                // Entries flagged IsError are skipped one at a time, and a file that throws while
                // being read is logged and left out, so the rest still list.
                if (fileInfo.IsError)
                {
                    continue;
                }
                try
                {
                    string mimeType = GetMimeType(fileInfo);

                    var fileProp = new FileInformation()
                    {
                        Name = fileInfo.Name,
                        Path = fileInfo.FullName,
                        ImageSource = GetImage(fileInfo),
                        Created = fileInfo.CreationTime,
                        Modified = fileInfo.LastWriteTime,
                        Size = Convert.ToString(fileInfo.Length),
                        Type = mimeType,
                        CreatedBy = fileInfo.GetOwner(),
                        NameWithoutExtension = fileInfo.NameWithoutExtension,
                        Extension = fileInfo.Extension,
                        Parent = _currentDirectory
                    };
                    fileInfos.Add(fileProp);
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex, "");
                }
            }
            return fileInfos;
        }

        /// <summary>
        /// Falls back to the bundled file image whenever the shell icon cannot be read or
        /// converted.
        /// </summary>
        private ImageSource GetImage(ZlpFileInfo fileInfo)
        {
            ImageSource img = new BitmapImage(new Uri("/Cyrenex.SPMigrator.WPF.App;component/Images/File-30.png", UriKind.Relative));
            try
            {
                var icon = IconReader.GetFileIcon(fileInfo.Name, IconReader.IconSize.Large, false);
                img = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                            icon.Handle,
                            System.Windows.Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                // Releases the native icon handle once the bitmap has been created from it.
                User32.DestroyIcon(icon.Handle);
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "");
            }
            return img;
        }

        private List<FileInformation> PrepareFolders(IEnumerable<ZlpDirectoryInfo> directories)
        {
            var directoryInfos = new List<FileInformation>();
            // One image instance is shared by every folder entry.
            ImageSource img = new BitmapImage(new Uri("/Cyrenex.SPMigrator.WPF.App;component/Images/folders.png", UriKind.Relative));
            foreach (var directoryInfo in directories)
            {
                // Unlike PrepareFiles, the first error stops the loop: folders collected before it
                // are kept and any later ones are dropped.
                if (directoryInfo.IsError)
                {
                    ViewExceptionDialog(new Exception(directoryInfo.ErrorMessage));
                    break;
                }
                try
                {
                    directoryInfos.Add(new FileInformation()
                    {
                        Name = directoryInfo.Name,
                        Path = directoryInfo.FullName,
                        Type = "File Folder",
                        ImageSource = img,
                        Created = directoryInfo.CreationTime,
                        Modified = directoryInfo.LastWriteTime,
                        Parent = _currentDirectory
                    });
                }
                catch (Exception ex)
                {
                    MigrationConfig.Logger.LogException(ex, "");
                }
            }
            return directoryInfos;
        }

        public async void ViewExceptionDialog(Exception exception)
        {
        }

        /// <summary>
        /// At the root it just reloads the root; otherwise it opens the current folder's Parent, or
        /// the root when there is none.
        /// </summary>
        public async Task RollUp()
        {
            if (ActiveParent != SKConstant.MyComputer)
            {
                if (_currentDirectory?.Parent != null)
                    await GetSubDirectories(_currentDirectory.Parent);
                else
                    await GetRootDirectory();
            }
            else
                await GetRootDirectory();
        }
        /// <summary>
        /// Reloads whatever is shown, the root or _currentDirectory, picking up changes on disk and
        /// clearing any search filter.
        /// </summary>
        public async void RefreshCollection()
        {
            if (this.ActiveParent == "My Computer")
                await GetRootDirectory();
            else
                await GetSubDirectories(this._currentDirectory);
        }

        public void OnItemSelected(IList selectedItems)
        {
            // The same SelectedResources instance is refilled rather than replaced.
            SelectedResources.Clear();
            SelectedResources.AddRange(selectedItems.Cast<FileInformation>());
            // SelectedResource is set only for a single selection; with three items selected it is
            // null, so ViewSelectedFileDetails then sends null.
            SelectedResource = SelectedResources.Count == 1 ? selectedResources.FirstOrDefault() : null;
            // Next is enabled on any selection change, including one that leaves nothing selected.
            this.CanEnableNxtBtn = true;
            // Tells the parent screen that later Teams settings must be reset, since screen 1's
            // selection changed.
            EventAggregator.PublishOnUIThread(new ResetTeamValuesMessage
            {
                CurrentScreenNumber = 1,
                ViewModelId = ParentViewModelId
            });
        }
        public void ViewSelectedFileDetails()
        {
            EventAggregator.PublishOnUIThread(new FilePropertiesMessage(this.SelectedResource, this.MigrationConfig.Id));
        }

        public void NavigateToNextScreen()
        {
            // Unlike the other messages, this one is published on the calling thread rather than
            // marshalled to the UI thread.
            EventAggregator.PublishOnCurrentThread(new NavigationMessage
            {
                ScreenNumber = NextScreenNumber,
                ViewModelId = ParentViewModelId
            });
        }

    }
}
