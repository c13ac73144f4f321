/*
 * Backs a WPF file-system explorer pane that lists drives and a few special folders at the root,
 * opens folders on demand, and supports search, delete, refresh, roll-up and drag-and-drop onto
 * the pane. Listing goes through GetRootDirectory or GetSubDirectories, which rebuild ResourceList
 * and point RawResourceList at the same unfiltered collection. SearchData and CloseSearch then
 * filter or restore from RawResourceList. CurrentDirectory and each item's Parent form a chain
 * that RollUp and RefreshCollection walk back along, with a null CurrentDirectory meaning the root
 * listing. Selection arrives through OnItemSelected and drives the details and multi-selection
 * visibility properties.
 */
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Extensions;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.Services.FileSystem;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.WPF.App.Dialogs;
using Cyrenex.SPMigrator.WPF.App.Helper.IconHelper;
using Cyrenex.SPMigrator.WPF.App.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZetaLongPaths;

namespace Cyrenex.SPMigrator.WPF.App.Controls
{
    public class FileSystemExplorerViewModel : ExplorerViewBase, IDropTarget
    {
        /// <summary>
        /// Used only to read the logical drives for the root listing; folder and file enumeration
        /// goes through ZetaFileSystemManager.
        /// </summary>
        private IFileSystemManager FileSystemManager { get; set; }

        private IZetaFileSystemManager ZetaFileSystemManager { get; set; }

        private string activeParent;

        /// <summary>
        /// Holds the displayed location, or SKConstant.MyComputer at the root; several members test
        /// it against the literal "My Computer" to detect the root.
        /// </summary>
        public string ActiveParent
        {
            get { return activeParent; }
            set
            {
                activeParent = value;
                NotifyOfPropertyChange(() => ActiveParent);
                // CanRollUp is derived from ActiveParent, so it must be re-announced whenever the
                // location changes.
                NotifyOfPropertyChange(() => CanRollUp);
            }
        }

        /// <summary>
        /// Null while the root listing is shown; otherwise the folder item whose contents are
        /// listed, and the value stamped as Parent on every child item.
        /// </summary>
        private FileInformation CurrentDirectory { get; set; }

        /// <summary>
        /// The system/desk module.
        /// </summary>
        private MigrationModule MigrationModule { get; set; }

        /// <summary>
        /// The unfiltered list of the current resources.
        /// </summary>
        public BindableCollection<FileInformation> RawResourceList { get; set; }

        private BindableCollection<FileInformation> resourceList;

        public BindableCollection<FileInformation> ResourceList
        {
            get { return resourceList; }
            set
            {
                resourceList = value;
                NotifyOfPropertyChange(() => ResourceList);
                // The count is captured only when a new collection is assigned; a null assignment
                // sets it to zero.
                ResourceListCount = value?.Count ?? 0;
            }
        }

        private int resourceListCount;

        public int ResourceListCount
        {
            get { return resourceListCount; }
            set
            {
                resourceListCount = value;
                NotifyOfPropertyChange(() => ResourceListCount);
            }
        }

        public bool AllowMultiResourceSelection { get; set; }

        private BindableCollection<FileInformation> selectedResources;

        public BindableCollection<FileInformation> SelectedResources
        {
            get { return selectedResources; }
            set
            {
                selectedResources = value;
                NotifyOfPropertyChange(() => SelectedResources);
                // The dependent properties are re-announced together because they are all computed
                // from this collection.
                NotifyOfPropertyChange(() => SelectedResource);
                NotifyOfPropertyChange(() => DetailsVisibility);
                NotifyOfPropertyChange(() => SelectedResourcesCount);
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }

        private FileInformation selectedResource;

        public FileInformation SelectedResource
        {
            get { return selectedResource; }
            set
            {
                selectedResource = value;
                NotifyOfPropertyChange(() => SelectedResource);
                NotifyOfPropertyChange(() => DetailsVisibility);
            }
        }

        private Visibility detailsVisibility;

        public Visibility DetailsVisibility
        {
            // The getter recomputes from SelectedResources and overwrites the field, so a value
            // passed to the setter lasts only until the next read; exactly one selected item shows
            // the details panel.
            get { return detailsVisibility = SelectedResources.Count == 1 ? Visibility.Visible : Visibility.Hidden; }
            set
            {
                detailsVisibility = value;
                NotifyOfPropertyChange(() => DetailsVisibility);
            }
        }

        private int selectedResourcesCount;

        public int SelectedResourcesCount
        {
            get { return selectedResourcesCount; }
            set
            {
                selectedResourcesCount = value;
                NotifyOfPropertyChange(() => SelectedResourcesCount);
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }

        private Visibility selectedItemsVisibility;

        public Visibility SelectedItemsVisibility
        {
            // Visible only for two or more selected items, the counterpart of DetailsVisibility,
            // which covers exactly one.
            get { return selectedItemsVisibility = SelectedResources.Count > 1 ? Visibility.Visible : Visibility.Hidden; }
            set
            {
                selectedItemsVisibility = value;
                NotifyOfPropertyChange(() => SelectedItemsVisibility);
            }
        }

        public bool CanRollUp
        {
            // False on the root listing, where there is no parent to go up to.
            get { return ActiveParent != "My Computer"; }
        }

        private bool showHiddenItemsChecked;

        /// <summary>
        /// Show hidden items checked.
        /// </summary>
        public bool ShowHiddenItemsChecked
        {
            get { return showHiddenItemsChecked; }
            set
            {
                showHiddenItemsChecked = value;
                // Changing this only raises the notification; the listing is re-read with the new
                // setting by ShowHiddenItem.
                NotifyOfPropertyChange(() => ShowHiddenItemsChecked);
            }
        }

        /// <summary>
        /// Constructor for the file system manager view model.
        /// </summary>
        /// <param name="fileSystemManager"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="parentVmId"></param>
        /// <param name="explorerPosition"></param>
        /// <param name="migrationModule"></param>
        public FileSystemExplorerViewModel(IFileSystemManager fileSystemManager, IEventAggregator eventAggregator, Guid parentVmId, ExplorerPosition explorerPosition, MigrationModule migrationModule, MigrationConfigPackage configPackage) : base(eventAggregator, explorerPosition, parentVmId, configPackage)
        {
            // Initialzie the file system manager
            FileSystemManager = fileSystemManager;
            // Both start as the same empty collection, so getters that read
            // SelectedResources.Count never see null before a selection arrives.
            RawResourceList = SelectedResources = new BindableCollection<FileInformation>();
            // These two services come from the IoC container rather than from constructor
            // parameters.
            ZetaFileSystemManager = IoC.Get<IZetaFileSystemManager>();
            DialogManager = IoC.Get<MetroDialogManager.IMetroDialogManager>();
            MigrationModule = migrationModule;
        }

        protected override async void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // The root listing is loaded only once the view exists, so the busy indicator and
            // collections are bound when they change.
            await GetRootDirectory();
        }

        private string GetMimeType(ZlpFileInfo fileInfo)
        {
            string mimeType = "application/unknown";
            // Looks the extension up under HKEY_CLASSES_ROOT and reads its "Content Type" value;
            // for example ".PDF" is lowercased to ".pdf", and if that key or value is missing the
            // result stays "application/unknown".
            var regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(fileInfo.Extension.ToLower());
            var contentType = regKey?.GetValue("Content Type");

            if (contentType != null)
                mimeType = contentType.ToString();

            return mimeType;
        }

        /// <summary>
        /// Simple method to call the delete item method
        /// </summary>
        /// <param name="keyArgs">Key args.</param>
        public void DeleteItem(KeyEventArgs keyArgs)
        {
            // Only the Delete key starts a deletion; every other key is ignored.
            if (keyArgs.Key == Key.Delete)
                DeleteItem();
        }

        /// <summary>
        /// Async method to delete a item.
        /// </summary>
        public async void DeleteItem()
        {
            // Nothing is deleted on the root listing or with no selection, so drives and the
            // special folders can never be removed from here.
            if (ActiveParent != "My Computer" && SelectedResources != null && SelectedResources.Count > 0)
            {
                IsBusy = true;
                // The confirmation is awaited first; any result other than Ok leaves the files
                // untouched.
                var result = await DialogManager.ShowModalPopup(new ConfirmDialogViewModel(SKConstant.Confirm, SKConstant.PermanentDeleteConfirmMessage, 80), this);

                if (result == MetroDialogManager.MetroDialogResult.Ok)
                {
                    try
                    {
                        BusyMessage = "Please wait while deleting the items...";

                        await Task.Run(() =>
                        {
                            // Runs on a background thread; an exception on one item stops the
                            // loop, so later items stay, and it surfaces through the await into
                            // the catch below.
                            foreach (FileInformation item in SelectedResources)
                            {
                                // Folders are recognised by the "File Folder" type given in
                                // PrepareFolders and removed recursively with their contents;
                                // files carry a MIME type as Type and take the File.Delete branch.
                                if (item.Type == "File Folder" && Directory.Exists(item.Path))
                                    Directory.Delete(item.Path, true);
                                else if (File.Exists(item.Path))
                                    File.Delete(item.Path);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        this.MigrationConfig.Logger.LogException(ex);
                    }
                    finally
                    {
                        BusyMessage = string.Empty;
                        IsBusy = false;
                        // The listing is always re-read afterwards, even after a failure, so
                        // removed items disappear and surviving ones remain visible.
                        RefreshCollection();
                    }
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Closes the search.
        /// </summary>
        public async void CloseSearch()
        {
            //Close the search view
            IsSearchEnabled = false;
            IsBusy = true;
            // The fixed one-second pause keeps the busy indicator up before the unfiltered list is
            // restored.
            await Task.Delay(1000);
            ResourceList = null;
            // A new collection is built from RawResourceList, so later filtering never alters the
            // unfiltered source.
            ResourceList = new BindableCollection<FileInformation>(RawResourceList);
            HasItems = ResourceList?.Count > 0;
            IsBusy = false;
        }

        /// <summary>
        /// Searchs the data based on the user filter criteria.
        /// </summary>
        public async void SearchData(KeyEventArgs e)
        {
            try
            {
                // Runs only on Return with non-blank text; other keys leave the current list as it
                // is.
                if (Key.Return == e.Key && !String.IsNullOrWhiteSpace(SearchText))
                {
                    IsBusy = true;

                    // SearchText itself is lowercased and every field is lowercased before
                    // Contains, making the match case-insensitive; for example "PDF" becomes "pdf"
                    // and matches an item whose Type is "application/pdf".
                    SearchText = SearchText.ToLower();
                    ResourceList = null;
                    // The filter runs on a background thread over RawResourceList and tests name,
                    // created and modified date strings, and type.
                    ResourceList = await Task.Run(() => new BindableCollection<FileInformation>(
                        RawResourceList.Where(x => x.Name.ToLower().Contains(SearchText) ||
                        x.Created.ToString().ToLower().Contains(SearchText) ||
                        x.Modified.ToString().ToLower().Contains(SearchText) ||
                        x.Type.ToLower().Contains(SearchText))));
                    HasItems = ResourceList.Count > 0;
                }
            }
            catch (Exception ex)
            {
                // On a failure the pane reports no items instead of keeping a partial result.
                HasItems = false;
                this.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Async method to get the root directory
        /// </summary>
        private async Task GetRootDirectory()
        {
            try
            {
                IsBusy = true;
                // Clearing both lists first makes the old listing vanish while the drives are
                // read.
                RawResourceList = ResourceList = null;
                ResourceList = new BindableCollection<FileInformation>();
                var logicalDrives = await Task.Run(() => FileSystemManager.GetDrivesInfo());
                CurrentDirectory = null;
                foreach (var logicalDrive in logicalDrives)
                {
                    FileInformation driveInfo = logicalDrive.RetriveFileInfoFromDrives();
                    // Drives whose Size string is "0" are left out of the root listing.
                    if (driveInfo.Size != "0")
                        ResourceList.Add(driveInfo);
                }

                // Desktop and the Personal folder are added after the drives as extra root
                // entries, named from the enum member names.
                ResourceList.Add(new FileInformation()
                {
                    Name = Environment.SpecialFolder.Desktop.ToString(),
                    Path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    Type = "System Folder",
                    ImageSource = new BitmapImage(new Uri("/Cyrenex.SPMigrator.WPF.App;component/Images/diskdrive.png", UriKind.Relative))
                });

                ResourceList.Add(new FileInformation()
                {
                    Name = Environment.SpecialFolder.Personal.ToString(),
                    Path = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Type = "System Folder",
                    ImageSource = new BitmapImage(new Uri("/Cyrenex.SPMigrator.WPF.App;component/Images/diskdrive.png", UriKind.Relative))
                });

                // RawResourceList and ResourceList share one instance here, so search filters this
                // root list.
                RawResourceList = ResourceList;
                ActiveParent = SKConstant.MyComputer;
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Async method to get the sub folders.
        /// </summary>
        /// <param name="obj">Object.</param>
        public async Task GetSubDirectories(FileInformation obj)
        {
            // A null item, such as CurrentDirectory on the root listing, does nothing; this is why
            // ShowHiddenItem has no effect at the root.
            if (obj == null)
                return;

            // Opening any location leaves search mode so the new list is shown unfiltered.
            IsSearchEnabled = false;

            var path = obj.Path;

            try
            {
                ShowHideBusy(true);
                var directoryInfo = new ZlpDirectoryInfo(obj.Path);
                if (directoryInfo.Exists)
                {
                    // CurrentDirectory must be set before enumeration because PrepareFolders and
                    // PrepareFiles copy it into each child's Parent, which RollUp later follows.
                    CurrentDirectory = obj;
                    ActiveParent = path.ToIoPath();
                    var directories = await GetAllFilesAndFoldersAsync(path);
                    RawResourceList = ResourceList = null;
                    ResourceList = new BindableCollection<FileInformation>(directories);
                    // RawResourceList is repointed at the new listing so search works against this
                    // folder.
                    RawResourceList = ResourceList;
                    NotifyOfPropertyChange(() => ResourceList);
                }
                else
                {
                    string exceptionMessage = string.Empty;
                    // A missing path gets a message and a return to the root only for mapped
                    // drives and folders; for other types nothing is shown and the current list
                    // stays.
                    if (obj.Type == "Mapped Drive" || obj.Type == "File Folder")
                    {
                        await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, null,
                        obj.Type == "Mapped Drive" ? "Your connected network drive is disconnected, So it will redirect to root level." : "Unable to find the parent folder path, it might have been deleted"), this);
                        await GetRootDirectory();
                    }
                }
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex);
                ViewExceptionDialog(ex);

                //To refresh the root dir in the error scnario.
                await RollUp();
            }
            finally
            {
                ShowHideBusy(false);
                // Runs on every path, including the early not-found branches, so HasItems always
                // matches the final list.
                HasItems = ResourceList != null && ResourceList?.Count > 0;
            }
        }

        /// <summary>
        /// Reloads the current directory with the hidden items setting.
        /// </summary>
        public async void ShowHiddenItem()
        {
            // Re-reads the current folder so CanShowFile and CanShowFolder apply the new
            // ShowHiddenItemsChecked value.
            await GetSubDirectories(CurrentDirectory);
        }

        /// <summary>
        /// Async method to get all the folders
        /// </summary>
        /// <param name="path">Path.</param>
        private async Task<List<FileInformation>> GetAllFilesAndFoldersAsync(string path)
        {
            IsBusy = true;

            // The short fixed pause runs before the first background enumeration starts.
            await Task.Delay(500);
            // The Where filter runs on the background thread and reads ShowHiddenItemsChecked
            // there, for every subfolder.
            var directories = await Task.Run(() => ZetaFileSystemManager.GetSubdirectories(path).Where(s => CanShowFolder(s)));
            var listOfFolderInformation = PrepareFolders(directories);

            IEnumerable<ZlpFileInfo> files;
            // SharePoint Online migrations list files through GetEnumerateFiles, all other modules
            // through GetFiles.
            if (MigrationModule == MigrationModule.SharePointOnline)
                files = await Task.Run(
                    () =>
                        ZetaFileSystemManager.GetEnumerateFiles(path).Where(s => CanShowFile(s)));
            else
                files = await Task.Run(
                     () =>
                     ZetaFileSystemManager.GetFiles(path).Where(s => CanShowFile(s)));
            // Folders come first in the list and files follow.
            listOfFolderInformation.AddRange(PrepareFiles(files));
            IsBusy = false;
            return listOfFolderInformation;
        }

        private bool CanShowFile(ZlpFileInfo zlpFileInfo)
        {
            // When hidden items are requested the expression reduces to "not System": a hidden
            // file is shown, a system file is not. Otherwise an item is shown only if it is
            // neither Hidden nor System.
            return ShowHiddenItemsChecked
                ? !((zlpFileInfo.Attributes & FileAttributes.Hidden) == 0 || (zlpFileInfo.Attributes & FileAttributes.System) != 0) || (zlpFileInfo.Attributes & FileAttributes.System) == 0
                : ((zlpFileInfo.Attributes & FileAttributes.Hidden) == 0 && (zlpFileInfo.Attributes & FileAttributes.System) == 0);
        }

        private bool CanShowFolder(ZlpDirectoryInfo zlpFolderInfo)
        {
            // Uses the same attribute rule as CanShowFile, applied to folders.
            return ShowHiddenItemsChecked
                ? !((zlpFolderInfo.Attributes & FileAttributes.Hidden) == 0 || (zlpFolderInfo.Attributes & FileAttributes.System) != 0) || (zlpFolderInfo.Attributes & FileAttributes.System) == 0
                : ((zlpFolderInfo.Attributes & FileAttributes.Hidden) == 0 && (zlpFolderInfo.Attributes & FileAttributes.System) == 0);
        }

        private List<FileInformation> PrepareFiles(IEnumerable<ZlpFileInfo> files)
        {
            List<FileInformation> fileInformationList = new List<FileInformation>();
            foreach (var fileInfo in files)
            {
                //If there is any error, it will skip that file
                if (fileInfo.IsError)
                    continue;

                // Each file is built in its own try, so one failing file is logged and the rest
                // are still listed.
                try
                {
                    string mimeType = GetMimeType(fileInfo);

                    FileInformation fileInformation = new FileInformation()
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
                        Parent = CurrentDirectory
                    };
                    fileInformationList.Add(fileInformation);
                }
                catch (Exception ex)
                {
                    this.MigrationConfig.Logger.LogException(ex);
                }
            }
            return fileInformationList;
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <returns>The image.</returns>
        /// <param name="fileInfo">File info.</param>
        private ImageSource GetImage(ZlpFileInfo fileInfo)
        {
            // The bundled file image is the fallback when the shell icon cannot be read or
            // converted.
            ImageSource icon = new BitmapImage(new Uri("/Cyrenex.SPMigrator.WPF.App;component/Images/File-30.png", UriKind.Relative));

            try
            {
                var iconFile = IconReader.GetFileIcon(fileInfo.Name, IconReader.IconSize.Large, false);
                icon = Imaging.CreateBitmapSourceFromHIcon(iconFile.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // The native icon handle is destroyed after conversion so it is not leaked; if
                // conversion throws, this line is skipped.
                User32.DestroyIcon(iconFile.Handle);
            }
            catch (Exception ex)
            {
                this.MigrationConfig.Logger.LogException(ex);
            }
            return icon;
        }

        private List<FileInformation> PrepareFolders(IEnumerable<ZlpDirectoryInfo> directories)
        {
            List<FileInformation> folderList = new List<FileInformation>();
            // One image instance is created per call and shared by all folder items.
            ImageSource icon = new BitmapImage(new Uri("/Cyrenex.SPMigrator.WPF.App;component/Images/folders.png", UriKind.Relative));
            foreach (ZlpDirectoryInfo zlpDirectoryInfo in directories)
            {
                //If there is no access to a folder, it shows the error and stops listing the folders
                if (zlpDirectoryInfo.IsError)
                {
                    ViewExceptionDialog(new Exception(zlpDirectoryInfo.ErrorMessage));
                    break;
                }

                try
                {
                    folderList.Add(new FileInformation()
                    {
                        Name = zlpDirectoryInfo.Name,
                        Path = zlpDirectoryInfo.FullName,
                        Type = "File Folder",
                        ImageSource = icon,
                        Created = zlpDirectoryInfo.CreationTime,
                        Modified = zlpDirectoryInfo.LastWriteTime,
                        Parent = CurrentDirectory,
                    });
                }
                catch (Exception ex)
                { 
                    this.MigrationConfig.Logger.LogException(ex);
                }
            }
            return folderList;
        }

        /// <summary>
        /// View the exception dialog.
        /// </summary>
        /// <param name="exception">The exception to show.</param>
        public async void ViewExceptionDialog(Exception exception)
        {
            // Shows only the exception message, without the stack, in a modal dialog.
            await DialogManager.ShowModalPopup(new ExceptionDetailsDialogViewModel(EventAggregator, ViewModelId, null, exception.Message), this);
        }

        /// <summary>
        /// Roll up to the parent directory.
        /// </summary>
        public async Task RollUp()
        {
            IsSearchEnabled = false;

            // At the root there is nowhere higher to go, so the root is simply reloaded.
            if (ActiveParent != SKConstant.MyComputer)
            {
                // A folder opened from the root has a null Parent, since CurrentDirectory was null
                // then, so rolling up from it returns to the root listing.
                if (CurrentDirectory?.Parent != null)
                    await GetSubDirectories(CurrentDirectory.Parent);
                else
                    await GetRootDirectory();
            }
            else
                await GetRootDirectory();
        }

        /// <summary>
        /// Refreshs the collection.
        /// </summary>
        public async void RefreshCollection()
        {
            IsSearchEnabled = false;
            // Reloads whichever listing is shown: the root, or the folder held in
            // CurrentDirectory.
            if (ActiveParent == "My Computer")
                await GetRootDirectory();
            else
                await GetSubDirectories(CurrentDirectory);
        }

        /// <summary>
        /// Raises the item selected event.
        /// </summary>
        /// <param name="selectedItems">Selected items.</param>
        public void OnItemSelected(System.Collections.IList selectedItems)
        {
            // The existing collection is refilled rather than replaced, so the SelectedResources
            // setter does not run and its notifications are not raised here.
            SelectedResources.Clear();
            SelectedResources.AddRange(selectedItems.Cast<FileInformation>());
            // SelectedResource is set only for a single selection and cleared otherwise; its
            // setter re-announces DetailsVisibility.
            SelectedResource = SelectedResources.Count == 1 ? selectedResources.FirstOrDefault() : null;
            // Setting the count raises SelectedItemsVisibility, which the in-place refill above
            // would not announce.
            SelectedResourcesCount = SelectedResources.Count;
        }

        /// <summary>
        /// Views the selected file details.
        /// </summary>
        public void ViewSelectedFileDetails()
        {
            // Sends the single selected item with this configuration's Id; with several or no
            // items selected the message carries null.
            EventAggregator.PublishOnUIThread(new FilePropertiesMessage(SelectedResource, MigrationConfig.Id));
        }

        /// <summary>
        /// Drags the over.
        /// </summary>
        /// <param name="dropInfo">Drop info.</param>
        public void DragOver(IDropInfo dropInfo)
        {
            // Drops are offered only inside a folder and only when data is being dragged; at the
            // root no adorner or effect is set.
            if (dropInfo.Data != null && ActiveParent != SKConstant.MyComputer)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                // A drag started from this same explorer is refused so items cannot be dropped
                // back where they came from.
                dropInfo.Effects = !IsDragSource && ActiveParent != "My Computer" ? DragDropEffects.All : DragDropEffects.None;
            }
        }

        /// <summary>
        /// Drops the event.
        /// </summary>
        /// <param name="dropInfo">Drop info.</param>
        public void Drop(IDropInfo dropInfo)
        {
            // The dropped data is not read here; a DraggedMessage tagged with this configuration's
            // Id and the FileSystem source kind is published for subscribers to act on.
            if (!IsDragSource && ActiveParent != "My Computer")
            {
                DraggedMessage message = new DraggedMessage()
                {
                    ViewModelId = this.MigrationConfig.Id,
                    SharePointSiteObject = SharePointSiteObject.FileSystem
                };

                EventAggregator.PublishOnUIThread(message);
            }
        }
    }
}
