/*
 * Copies SharePoint content to the local file system. Webs become folders that hold "Lists",
 * "Libraries" and, optionally, "Sub Webs" folders. Library folders and files are written as
 * directories and files, and list or library metadata goes into Excel workbooks with one sheet per
 * view. The public StartExport overloads and ExportSelectedContent resolve each requested object
 * and pass it down through ExportWeb, ExportList/ExportListData and
 * ExportLibrary/ExportLibraryData. Outcomes become report entries through the shared
 * MigrationConfig, which also supplies the source connection, logger and cancellation token.
 * Over-long paths are redirected by CheckForUrlLimit, and name clashes follow the configured skip,
 * replace or keep-both behaviour.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Microsoft.Win32.SafeHandles;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.Helper.Migration;
using Cyrenex.SPMigrator.Services.Common;
using Cyrenex.SPMigrator.Services.Contracts;
using Cyrenex.SPMigrator.Services.Contracts.Helper;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.Services.Implementation;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Common;
using Cyrenex.SPMigrator.SKModels.Events;
using Cyrenex.SPMigrator.SKModels.Helper;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;
using Cyrenex.SPMigrator.SKModels.ViewModel;
using Caliburn.Micro;

namespace Cyrenex.SPMigrator.WPF.App.Export
{
    /// <summary>
    /// Runs one export. Construct it with the factory and the chosen options, call a public entry
    /// point, then dispose it. SharePoint helpers are taken from the factory for each step and
    /// disposed right after use, so no helper instance outlives a single call. The entry points
    /// export into ActiveParent, and nested folders are created below it top-down.
    /// </summary>
    public class ExportService : IDisposable
    {
        /// <summary>
        /// Supplies the shared migration configuration and every per-call helper instance. Unlike
        /// the other references, it is not cleared in Dispose.
        /// </summary>
        private IMigrationBaseFactory MigrationBaseFactory { get; }
        /// <summary>
        /// Obtained once in the constructor. Used for report entries, folder detection, URL
        /// joining, file-name extraction and filling metadata rows. Cleared on dispose.
        /// </summary>
        private ISKMigrationHelper MigrationHelper { get; set; }
        /// <summary>
        /// Shared run state: the source connection, the current source web, the logger, the report
        /// id, the cancellation token and the notification hooks that feed the progress UI and the
        /// report.
        /// </summary>
        private MigrationConfigPackage MigrationConfig { get; set; }
        /// <summary>
        /// User choices that steer most branches: what to include, the item filters, the version
        /// count, path-length handling, name-clash behaviour and metadata output location.
        /// </summary>
        private ExportOptions ExportOptions { get; set; }
        /// <summary>
        /// Top-level destination folder, copied from ExportOptions.Target. Both StartExport
        /// overloads export into it.
        /// </summary>
        private string ActiveParent { get; set; }
        public IExcelManager ExcelManager { get; set; }
        /// <summary>
        /// MigrationConfig is read from the factory during construction, so the factory must
        /// already hold the configuration. ExportOptions must be non-null because Target is read
        /// immediately.
        /// </summary>
        public ExportService(IMigrationBaseFactory migrationBaseFactory, ExportOptions exportOptions)
        {
            MigrationBaseFactory = migrationBaseFactory;
            ExportOptions = exportOptions;
            ActiveParent = ExportOptions.Target;
            MigrationConfig = migrationBaseFactory.MigrationConfig;
            // The Excel manager comes from the Caliburn.Micro IoC container rather than from the
            // migration factory.
            ExcelManager = IoC.Get<IExcelManager>();
            MigrationHelper = MigrationBaseFactory.GetInstance<ISKMigrationHelper>();
        }

        private readonly SafeHandle _handle = new SafeFileHandle(IntPtr.Zero, true);
        private bool _disposed;

        /// <summary>
        /// Standard dispose pattern: releases resources once and tells the garbage collector that
        /// no finalizer work remains.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by _disposed, so repeated calls do nothing. Managed references are dropped only
        /// on the explicit path. After that the service cannot export again, because the export
        /// methods dereference MigrationConfig and ExportOptions.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                _handle.Dispose();
                MigrationConfig = null;
                MigrationHelper = null;
                ExportOptions = null;
            }
            _disposed = true;
        }

        /// <summary>
        /// Exports items chosen by key. For Site and Web the key is the web URL. For Library and
        /// List it is the list id, parsed as a GUID and looked up in
        /// MigrationConfig.CurrentSourceWeb. Each item is handled on its own: a missing object or a
        /// failure becomes a report entry and the loop moves on, while cancellation stops the whole
        /// run.
        /// </summary>
        public async Task StartExport(List<KeyValuePair<string, SharePointSiteObject>> selectedItems)
        {
            foreach (var item in selectedItems)
            {
                try
                {
                    // Site and Web take the same path. They differ only in the report entry
                    // written when the web cannot be fetched.
                    switch (item.Value)
                    {
                        case SharePointSiteObject.Site:
                            SKWeb webResources;
                            using (var webHelper = MigrationBaseFactory.GetInstance<ISKWebHelper>())
                            {
                                // The helper is disposed as soon as the web is fetched, before the
                                // long-running export begins.
                                webResources = await webHelper.GetWebByUrl(MigrationConfig.SourceConnection, item.Key);
                            }

                            // A null web means it could not be fetched. The item is reported and
                            // the next key is processed instead of throwing.
                            if (webResources == null)
                            {
                                // The entry uses the key as both title and destination, and takes
                                // the site URL and web id from the current source web.
                                var notfoundweb = MigrationHelper.CreateItemDetails(item.Key, SKConstant.SiteObjectTypes[SharePointSiteObject.Web], SharePointSiteObject.Web, MigrationConfig, MigrationConfig.CurrentSourceWeb.SiteUrl, item.Key, null, null, string.Empty, string.Empty, MigrationConfig.CurrentSourceWeb.WebId, string.Empty);
                                notfoundweb.Status = ItemMigrationStatus.NotMigrated;
                                notfoundweb.Details = "Unable to fetch the web.";
                                MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = notfoundweb, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                                continue;
                            }

                            MigrationConfig.Logger.LogInfoMessage("StartExport : Export of Current Web Started (ExportCurrentWeb)");
                            // The fetched web is converted into a Resource so that the same
                            // ExportWeb routine serves both overloads. Output goes under
                            // ActiveParent.
                            await ExportWeb(ModelConverter.ToResource(webResources), ActiveParent);
                            MigrationConfig.Logger.LogInfoMessage("StartExport : Export of Current Web Completed (ExportCurrentWeb)");
                            break;
                        case SharePointSiteObject.Web:
                            SKWeb webToMigrateResources;
                            using (var webHelper = MigrationBaseFactory.GetInstance<ISKWebHelper>())
                            {
                                webToMigrateResources = await webHelper.GetWebByUrl(MigrationConfig.SourceConnection, item.Key);
                            }

                            if (webToMigrateResources == null)
                            {
                                // Unlike the Site case, this entry keeps whatever status and
                                // details CreateItemDetails assigns.
                                var notfoundweb = MigrationHelper.CreateItemDetails("Web not found", SharePointSiteObject.Web.ToString(), SharePointSiteObject.Web, MigrationConfig, MigrationConfig.CurrentSourceWeb.SiteUrl, item.Key, null, null, string.Empty, string.Empty, MigrationConfig.CurrentSourceWeb.WebId, string.Empty);
                                MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = notfoundweb, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                                continue;
                            }

                            MigrationConfig.Logger.LogInfoMessage("StartExport : Export of Selected Web Started (ExportWeb)");
                            await ExportWeb(ModelConverter.ToResource(webToMigrateResources), ActiveParent);
                            MigrationConfig.Logger.LogInfoMessage("StartExport : Export of Selected Web Completed (ExportWeb)");
                            break;
                        case SharePointSiteObject.Library:
                            SKListOrLibrary libraryResources;

                            using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
                            {
                                // Library lookups use the current source web's site URL, so a key
                                // must be the id of a list in that web.
                                libraryResources = await listHelper.GetListById(SKHelper.ParseGuid(item.Key), MigrationConfig.SourceConnection, MigrationConfig.CurrentSourceWeb.SiteUrl);
                            }

                            if (libraryResources == null)
                            {
                                var notfoundlibrary = MigrationHelper.CreateItemDetails("Library not found", SKConstant.SiteObjectTypes[SharePointSiteObject.Library], SharePointSiteObject.Library, MigrationConfig, MigrationConfig.CurrentSourceWeb.SiteUrl, item.Key, null, null, string.Empty, string.Empty, MigrationConfig.CurrentSourceWeb.WebId, string.Empty);
                                MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = notfoundlibrary, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                                continue;
                            }

                            MigrationConfig.Logger.LogInfoMessage("StartExport : Export of Library Started (ExportLibrary)");
                            // Libraries and lists are exported straight into ActiveParent, not
                            // into a "Libraries" or "Lists" subfolder.
                            await ExportLibrary(libraryResources, ActiveParent, MigrationConfig.CurrentSourceWeb);
                            MigrationConfig.Logger.LogInfoMessage("StartExport : Export of Library Completed (ExportLibrary)");
                            break;
                        case SharePointSiteObject.List:
                            SKListOrLibrary listResources;

                            using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
                            {
                                listResources = await listHelper.GetListById(SKHelper.ParseGuid(item.Key), MigrationConfig.SourceConnection, MigrationConfig.CurrentSourceWeb.SiteUrl);
                            }

                            if (listResources == null)
                            {
                                var notfoundlibrary = MigrationHelper.CreateItemDetails("List not found", SKConstant.SiteObjectTypes[SharePointSiteObject.List], SharePointSiteObject.List, MigrationConfig, MigrationConfig.CurrentSourceWeb.SiteUrl, item.Key, null, null, string.Empty, string.Empty, MigrationConfig.CurrentSourceWeb.WebId, string.Empty);
                                MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = notfoundlibrary, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                                continue;
                            }

                            MigrationConfig.Logger.LogInfoMessage("StartExport : Export of List Started (ExportList)");
                            await ExportList(listResources, ActiveParent, MigrationConfig.CurrentSourceWeb);
                            MigrationConfig.Logger.LogInfoMessage("StartExport : Export of List Completed (ExportList)");
                            break;
                        default:
                            // Any other object type is treated as an error. It reaches the generic
                            // catch below, which writes a failure entry for this key.
                            throw new Exception("Unknown SharePoint Object, Cyrenex Migrator cannot Export");
                    }
                    // Checked after each item, so a cancel request stops the loop between items.
                    MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException)
                {
                    // Rethrown untouched, so a cancellation is not reported as an item failure.
                    throw;
                }
                catch (Exception ex)
                {
                    // The failure entry records the raw key and type, with ActiveParent as the
                    // destination, because the object may never have been resolved.
                    var erroritem = MigrationHelper.CreateItemDetails(item.Key, item.Value.ToString(), item.Value, MigrationConfig, MigrationConfig.CurrentSourceWeb.SiteUrl, ActiveParent, null, null, string.Empty, string.Empty, MigrationConfig.CurrentSourceWeb.WebId, string.Empty);
                    erroritem.Action = MigrateAction.MigrateContent;
                    erroritem.Status = ItemMigrationStatus.NotMigrated;
                    erroritem.Details = $"Export of {item.Key} {item.Value} Failed. Error Details : {ex.Message}";
                    MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = erroritem, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                    MigrationConfig.Logger.LogError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Exports Resource nodes that are already resolved. Webs are exported directly. Lists and
        /// libraries are fetched again by id from the resource's own site URL. The start of each
        /// resource is announced before the work and its completion in finally, so the UI sees a
        /// completed message even when the resource failed.
        /// </summary>
        public async Task StartExport(List<Resource> resources)
        {
            foreach (var resource in resources)
            {
                MigrationConfig.NotifyProgress($"Exporting of '{resource.Name}' {resource.NodeType} Started");
                try
                {
                    switch (resource.NodeType)
                    {
                        case SharePointSiteObject.Site:
                            MigrationConfig.Logger.LogInfoMessage("StartExport : Export of Current Web Started (ExportCurrentWeb)");
                            await ExportWeb(resource, ActiveParent);
                            MigrationConfig.Logger.LogInfoMessage("StartExport : Export of Current Web Completed (ExportCurrentWeb)");
                            break;
                        case SharePointSiteObject.Web:
                            MigrationConfig.Logger.LogInfoMessage("StartExport : Export of Selected Web Started (ExportWeb)");
                            await ExportWeb(resource, ActiveParent);
                            MigrationConfig.Logger.LogInfoMessage("StartExport : Export of Selected Web Completed (ExportWeb)");
                            break;
                        case SharePointSiteObject.Library:
                            using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
                            {
                                // A null result throws, so the shared catch below writes the
                                // failure entry.
                                var libraryResources = await listHelper.GetListById(SKHelper.ParseGuid(resource.ID), MigrationConfig.SourceConnection, resource.SiteUrl);

                                if (libraryResources == null)
                                {
                                    throw new Exception("Unable to fetch library " + resource.Name + " from web " + resource.SiteUrl);
                                }

                                MigrationConfig.Logger.LogInfoMessage("StartExport : Export of Library Started (ExportLibrary)");
                                // The library is exported with CurrentSourceWeb as its source web,
                                // not with a web built from resource.SiteUrl.
                                await ExportLibrary(libraryResources, ActiveParent, MigrationConfig.CurrentSourceWeb);
                                MigrationConfig.Logger.LogInfoMessage("StartExport : Export of Library Completed (ExportLibrary)");
                            }
                            break;
                        case SharePointSiteObject.List:
                            using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
                            {
                                var listResources = await listHelper.GetListById(SKHelper.ParseGuid(resource.ID), MigrationConfig.SourceConnection, resource.SiteUrl);

                                if (listResources == null)
                                {
                                    throw new Exception("Unable to fetch library " + resource.Name + " from web " + resource.SiteUrl);
                                }

                                MigrationConfig.Logger.LogInfoMessage("StartExport : Export of List Started (ExportList)");
                                await ExportList(listResources, ActiveParent, MigrationConfig.CurrentSourceWeb);
                                MigrationConfig.Logger.LogInfoMessage("StartExport : Export of List Completed (ExportList)");
                            }
                            break;
                        default:
                            throw new Exception("Unknown SharePoint Object, Cyrenex Migrator cannot Export");
                    }
                    MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException)
                {
                    // Logged and rethrown. The finally block still posts the completed progress
                    // message for this resource.
                    MigrationConfig.Logger.LogError("Operation Cancelled");
                    throw;
                }
                catch (Exception ex)
                {
                    // Built with CreateTransferredItem, so the entry carries the resource URL, its
                    // parsed id and the name and URL of the current source web.
                    var item = CreateTransferredItem(resource.Name, resource.NodeType, ItemMigrationStatus.NotMigrated, resource.Url, string.Empty, SKHelper.ParseGuid(resource.ID), MigrationConfig.CurrentSourceWeb.SiteName, MigrationConfig.CurrentSourceWeb.SiteUrl, string.Empty, ActiveParent);
                    item.Details = "Export of " + resource.Name + " " + resource.NodeType + " Failed. Error Details : " + ex.Message;
                    MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = item, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                    MigrationConfig.Logger.LogError(ex.Message);
                }
                finally
                {
                    // Sent whether the export succeeded, failed or was cancelled.
                    MigrationConfig.NotifyProgress($"Exporting of '{resource.Name}' {resource.NodeType} Completed");
                }
            }
        }

        /// <summary>
        /// Creates folderPath only when parentFolderPath already exists, so folders must be created
        /// top-down. Ordinary errors are not thrown. A missing parent or a failed creation becomes
        /// a NotMigrated folder entry, and callers continue. Later existence checks in the file and
        /// folder exports then report writes into the absent folder.
        /// </summary>
        private void CreateDirectoryIfNotExists(string folderPath, string parentFolderPath)
        {
            if (Directory.Exists(parentFolderPath))
            {
                try
                {
                    MigrationConfig.Logger.LogInfoMessage("CreateDirectoryIfNotExists : Creation of Directory in File System Started (CreateDirectory)");
                    // Directory.CreateDirectory succeeds silently when the folder already exists,
                    // so a rerun into the same destination does not fail here.
                    Directory.CreateDirectory(folderPath);
                    MigrationConfig.Logger.LogInfoMessage("CreateDirectoryIfNotExists : Creation of Directory in File System Completed (CreateDirectory)");
                    // A cancellation thrown here is caught by the handler below and reported as a
                    // folder failure instead of propagating.
                    MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                }
                catch (Exception ex)
                {
                    // Folder failures carry no site URL, list id or web id; only the path and its
                    // intended parent are recorded.
                    var item = MigrationHelper.CreateItemDetails(folderPath, SKConstant.SiteObjectTypes[SharePointSiteObject.SharePointFolder], SharePointSiteObject.SharePointFolder, MigrationConfig, string.Empty, parentFolderPath, Guid.Empty, Guid.Empty, string.Empty, string.Empty, "", "");
                    item.Details = "Creation of folder with path '" + folderPath + "' failed. Error details : " + ex.Message;
                    item.Status = ItemMigrationStatus.NotMigrated;
                    MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = item, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                }
            }
            else
            {
                var item = MigrationHelper.CreateItemDetails(folderPath, SKConstant.SiteObjectTypes[SharePointSiteObject.SharePointFolder], SharePointSiteObject.SharePointFolder, MigrationConfig, string.Empty, parentFolderPath, Guid.Empty, Guid.Empty, string.Empty, string.Empty, "", "");
                item.Details = "Creation of folder with path '" + folderPath + "' failed. Error details : Parent folder doesn't exists.";
                item.Status = ItemMigrationStatus.NotMigrated;
                MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = item, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
            }
        }

        /// <summary>
        /// Exports one web into a folder named after the web. It then exports the web's lists, its
        /// libraries and, when enabled, its sub-webs, which recurse back through ExportWeb.
        /// Cancellation is checked after each stage.
        /// </summary>
        private async Task ExportWeb(Resource resource, string currentDestinationPath)
        {
            // The cleaned web name is appended to the destination. CheckForUrlLimit returns the
            // parent to test against and the final folder path; both may be moved under
            // LimitExceededPath.
            var folderDetails = CheckForUrlLimit(SKHelper.ReplaceSpecialChar(resource.Name, ExportOptions.ReplaceWith), currentDestinationPath);
            var parentFolder = folderDetails.Item1;
            currentDestinationPath = folderDetails.Item2;

            using (var exportFileToFs = MigrationBaseFactory.GetInstance<ISKExportFileToFS>())
            {
                // A web whose name the exporter rejects is skipped silently: no folder, no report
                // entry and no children.
                var isRestrictedName = exportFileToFs.CheckRestrictedFileFolderName(resource.Name, false);
                if (isRestrictedName) return;

                // Creation failures are reported but do not stop the export. Children whose parent
                // is then missing are reported one by one as they fail.
                CreateDirectoryIfNotExists(currentDestinationPath, parentFolder);
            }

            MigrationConfig.Logger.LogInfoMessage("ExportWebsAllData : Fetching of Source Web List/Library Started (GetListCollection)");
            List<SKListBase> srcListsLibaries;
            using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
            {
                // Lists and libraries are fetched together in one call. The two blocks below split
                // them by SPSiteObject.
                srcListsLibaries = await listHelper.GetLists(MigrationConfig.SourceConnection, resource.Url, true);
            }
            MigrationConfig.Logger.LogInfoMessage("ExportWebsAllData : Fetching of Source Web List/Library Completed (GetListCollection)");
            MigrationConfig.CancellationToken.ThrowIfCancellationRequested();

            // Lists go first, into a "Lists" subfolder. Each branch runs only when its option is
            // on and the web has at least one list or library.
            if (ExportOptions.CanMigrateLists && srcListsLibaries.Count > 0)
            {
                MigrationConfig.Logger.LogInfoMessage("ExportWebsAllData : Exporting of Source Web Lists Started");
                var listsOnly = srcListsLibaries.Where(lb => lb.SPSiteObject == SharePointSiteObject.List).Select(lb => ModelConverter.ToResource(lb)).ToList();
                if (listsOnly.Count > 0) await ExportLists(listsOnly, resource, currentDestinationPath);
                MigrationConfig.Logger.LogInfoMessage("ExportWebsAllData : Exporting of Source Web Lists Completed");
                MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
            }

            if (ExportOptions.CanMigrateLibraries && srcListsLibaries.Count > 0)
            {
                MigrationConfig.Logger.LogInfoMessage("ExportWebsAllData : Exporting of Source Web Libraries Started");
                // Libraries follow, into a "Libraries" subfolder beside "Lists".
                var librariesOnly = srcListsLibaries.Where(lb => lb.SPSiteObject == SharePointSiteObject.Library).Select(lb => ModelConverter.ToResource(lb)).ToList();
                if (librariesOnly.Count > 0) await ExportLibraries(librariesOnly, resource, currentDestinationPath);
                MigrationConfig.Logger.LogInfoMessage("ExportWebsAllData : Exporting of Source Web Libraries Completed");
                MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
            }

            // Sub-webs are fetched only after this web's lists and libraries have finished.
            if (ExportOptions.CanMigrateSubWebs)
            {
                MigrationConfig.Logger.LogInfoMessage("ExportWebsAllData : Fetching of Source Web SubWebs Started (GetWebs)");
                List<Resource> subWebs;
                using (var webHelper = MigrationBaseFactory.GetInstance<ISKWebHelper>())
                {
                    subWebs = await webHelper.GetWebs(MigrationConfig.SourceConnection, resource.Url);
                }
                MigrationConfig.Logger.LogInfoMessage("ExportWebsAllData : Fetching of Source Web SubWebs Completed (GetWebs)");
                MigrationConfig.CancellationToken.ThrowIfCancellationRequested();

                // Returning here only skips the sub-web work, since lists and libraries are
                // already done.
                if (subWebs.Count == 0) return;

                // Create Sub-Webs Folder
                MigrationConfig.Logger.LogInfoMessage("ExportWebsAllData : Exporting of Source Web SubWebs Started");
                // With a flattened hierarchy, sub-webs are exported beside this web's folder, in
                // its parent, instead of inside it.
                await ExportSubWebs(subWebs, ExportOptions.CanAllowFlattenHierarchy ? parentFolder : currentDestinationPath);
                MigrationConfig.Logger.LogInfoMessage("ExportWebsAllData : Exporting of Source Web SubWebs Completed");
                MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Creates a "Lists" folder under the web folder and exports each list into it. Each list
        /// is fetched again by id. A failure for one list is reported with the list's URL and id
        /// and the loop goes on, while cancellation ends the run.
        /// </summary>
        private async Task ExportLists(List<Resource> listsOnly, Resource web, string currentDestinationPath)
        {
            var folderDetails = CheckForUrlLimit("Lists", currentDestinationPath);
            var parentFolder = folderDetails.Item1;
            var currentDestinationPathForList = folderDetails.Item2;

            CreateDirectoryIfNotExists(currentDestinationPathForList, parentFolder);
            using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
            {
                foreach (var listResource in listsOnly)
                {
                    try
                    {
                        // Lists are fetched from the list resource's own site URL, while one
                        // helper instance serves the whole loop.
                        var list = await listHelper.GetListById(SKHelper.ParseGuid(listResource.ID), MigrationConfig.SourceConnection, listResource.SiteUrl);

                        if (list == null)
                        {
                            throw new Exception("Unable to fetch library " + listResource.Name + " from web " + listResource.SiteUrl);
                        }

                        MigrationConfig.NotifyProgress($"Exporting of '{listResource.Name}' List Started");
                        MigrationConfig.Logger.LogInfoMessage("ExportLists : Export of {0} List Satrted (ExportList)");
                        // The source web info is built from the web resource, so report entries
                        // point at this web rather than at MigrationConfig.CurrentSourceWeb.
                        await ExportList(list, currentDestinationPathForList, new SKWebInfo { SiteUrl = web.Url, SiteName = web.Name, WebId = web.ID });
                        MigrationConfig.Logger.LogInfoMessage("ExportLists : Export of {0} List Completed (ExportList)");
                        MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                    }
                    catch (OperationCanceledException)
                    {
                        MigrationConfig.Logger.LogError("Operation Cancelled");
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // The failure entry uses the "Lists" folder's parent as the destination,
                        // because the list's own folder may never have been created.
                        var item = MigrationHelper.CreateItemDetails(listResource.Name, SKConstant.SiteObjectTypes[listResource.NodeType], listResource.NodeType, MigrationConfig, web.SiteUrl, parentFolder, SKHelper.ParseGuid(listResource.ID), Guid.Empty, SKHelper.GetAbsoultePathFromUrl(SKHelper.UrlCombine(listResource.SiteUrl, listResource.Url)), parentFolder);
                        item.Status = ItemMigrationStatus.NotMigrated;
                        item.Details = "Export of '" + listResource.Name + "' " + listResource.NodeType + " failed. Error Details : " + ex.Message;
                        MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = item, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                        MigrationConfig.Logger.LogError(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the list's items on a worker thread, using the date range, CAML and
        /// missing-folder options from ExportOptions, then writes them out through ExportListData.
        /// An empty result is reported as NotMigrated and nothing is created on disk.
        /// </summary>
        private async Task ExportList(SKListOrLibrary list, string currentDestinationPath, SKWebInfo srcWeb)
        {
            MigrationConfig.NotifyProgress($"Fetching list Items of '{list.Title}' {list.SPSiteObject} Started");
            MigrationConfig.Logger.LogInfoMessage("ExportList : Fetching the List Items from the List '" + list.Title + "' Started (GetListItems)");

            List<XmlNode> srcItems;
            using (var listItemHelper = MigrationBaseFactory.GetInstance<ISKListItemHelper>())
            {
                var sKMigrationTemplate = new SKMigrationTemplate()
                {
                    ListCopyOption = new ListCopyOption()
                    {
                        AdvancedFilterType = ExportOptions.AdvancedFilterType,
                        IsFilterByRangeEnabled = ExportOptions.IsFilterByRangeEnabled,
                        FilterByRangeType = ExportOptions.FilterByRangeType,
                        FilterRangeStartDate = ExportOptions.FilterRangeStartDate,
                        FilterRangeEndDate = ExportOptions.FilterRangeEndDate,
                        CAMLQuery = ExportOptions.CAMLQuery,
                        CanIncludeMissingFolders = ExportOptions.CanIncludeMissingFolders
                    }
                };
                // Task.Run keeps the synchronous fetch off the calling thread. The helper is
                // disposed only after the await finishes.
                srcItems = await Task.Run(() => listItemHelper.GetListItems(list, MigrationConfig.SourceConnection, sKMigrationTemplate));
            }
            MigrationConfig.Logger.LogInfoMessage("ExportList : Fetching the List Item from the list '" + list.Title + "' Completed (etListItems)");

            MigrationConfig.CancellationToken.ThrowIfCancellationRequested();

            // An empty list stops here before any folder is made, so empty lists leave no trace on
            // disk.
            if (srcItems.Count == 0)
            {
                var logItem = MigrationHelper.CreateItemDetails(list.Title, SKConstant.SiteObjectTypes[SharePointSiteObject.List], SharePointSiteObject.List, MigrationConfig, srcWeb.SiteUrl, currentDestinationPath, list.Id, Guid.Empty, list.AbsoluteUrl);
                logItem.Status = ItemMigrationStatus.NotMigrated;
                logItem.Action = MigrateAction.Copy;
                logItem.Details = "No items found in the '" + list.Title + "' to export";
                MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = logItem, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                return;
            }

            await ExportListData(srcItems, list, currentDestinationPath, srcWeb);
        }

        /// <summary>
        /// Writes a list's data into a folder named after the cleaned list title: attachments
        /// first, then the Excel workbook. Attachments must finish first because their file-system
        /// paths fill the workbook's source path column.
        /// </summary>
        private async Task ExportListData(List<XmlNode> srcItems, SKListOrLibrary list, string currentDestinationPath, SKWebInfo srcWeb)
        {
            // A null cleaned title becomes "", which puts the list's output straight into the
            // given destination.
            var folderDetails = CheckForUrlLimit(SKHelper.ReplaceSpecialChar(list.Title, ExportOptions.ReplaceWith) ?? "", currentDestinationPath);
            var parentFolder = folderDetails.Item1;
            var destPath = folderDetails.Item2;

            // create list folder
            CreateDirectoryIfNotExists(destPath, parentFolder);

            MigrationConfig.Logger.LogInfoMessage("ExportList : Exporting of Source Lists Attachments Started (ExportAttachment)");
            // Only items whose ows_Attachments attribute is exactly "1" count, and their ows_ID
            // values are parsed as integers. Example: items 3 and 7 flagged "1" and item 5 flagged
            // "0" give [3, 7].
            var attachemntItemIds = srcItems.Where(srcItem => srcItem.Attributes?["ows_Attachments"] != null && srcItem.Attributes["ows_Attachments"].Value == "1")
                                            .Select(srcItem => Convert.ToInt32(srcItem.Attributes["ows_ID"].Value)).ToList();
            var fsAttachment = await ExportAttachments(attachemntItemIds, list, destPath, srcWeb);
            MigrationConfig.Logger.LogInfoMessage("ExportList: Exporting  of Source Lists Attachment Completed (ExportListToExcel)");
            MigrationConfig.CancellationToken.ThrowIfCancellationRequested();

            MigrationConfig.NotifyProgress($"Exporting List Items Metadata of '{list.Title}' {list.SPSiteObject} to Excel Started");
            MigrationConfig.Logger.LogInfoMessage("ExportList : Export the List to Excel Started (ExportListToExcel)");
            // ExportListToExcel is async. Task.Run unwraps its task, so this await waits until the
            // workbook is written.
            await Task.Run(() => ExportListToExcel(srcItems, list, destPath, parentFolder, srcWeb, fsAttachment));
            MigrationConfig.Logger.LogInfoMessage("ExportList : Export the List to Excel Completed (ExportListToExcel)");
            MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
        }

        private async Task<List<SKFile>> ExportAttachments(List<int> attachmentIds, SKListOrLibrary list, string destPath, SKWebInfo srcWeb)
        {
            var fsAttachments = new List<SKFile>();
            if (attachmentIds.Count > 0)
            {
                var destAttachmentPath = Path.Combine(destPath, "Attachments");
                CreateDirectoryIfNotExists(destAttachmentPath, destPath);

                MigrationConfig.NotifyProgress("Exporting attachments of '" + list.Title + "' list Started");

                // One folder per item id is made up front, so each attachment's parent already
                // exists when it is downloaded.
                foreach (var id in attachmentIds)
                    CreateDirectoryIfNotExists(Path.Combine(destAttachmentPath, Convert.ToString(id)), destAttachmentPath);

                MigrationConfig.Logger.LogInfoMessage("ExportAttachments : Fetching of Attachments Collection Info Started (GetAttachmentsInfo)");

                List<SKAttachment> attachments;
                using (var listToExcelHelper = MigrationBaseFactory.GetInstance<ISKListToExcelHelper>())
                {
                    // Attachment details for all the requested items are fetched in one call
                    // before any download starts.
                    attachments = await Task.Run(() => listToExcelHelper.GetAttachmentsInfo(MigrationConfig.SourceConnection, srcWeb.SiteUrl, list, attachmentIds));
                }
                MigrationConfig.Logger.LogInfoMessage("ExportAttachments : Fetching of Attachments Collection Info Completed (GetAttachmentsInfo)");
                MigrationConfig.CancellationToken.ThrowIfCancellationRequested();

                foreach (var attachment in attachments)
                {
                    var attachmentPathInFs = Path.Combine(destAttachmentPath, Convert.ToString(attachment.ItemId), attachment.Name);
                    // The report entry is created before the attempt, so every outcome below only
                    // updates it.
                    var migrationItem = MigrationHelper.CreateItemDetails(attachment.Name, SKConstant.SiteObjectTypes[SharePointSiteObject.ListAttachment], SharePointSiteObject.ListAttachment, MigrationConfig, srcWeb.SiteUrl, destAttachmentPath, list.Id, Guid.Empty, attachment.Url, attachmentPathInFs);

                    try
                    {
                        MigrationConfig.CancellationToken.ThrowIfCancellationRequested();

                        SKFile fsAttachment;
                        // A file already on disk follows the name-clash rule. KeepBoth downloads
                        // to a numbered name. Any other setting, Replace included, keeps the
                        // existing file and reports BestEfforts.
                        if (!File.Exists(attachmentPathInFs))
                            fsAttachment = await FetchAndCreateAttachment(list, attachment, migrationItem, attachmentPathInFs, Path.Combine(destAttachmentPath, Convert.ToString(attachment.ItemId)), srcWeb.SiteUrl);
                        else
                        {
                            if (ExportOptions.SilentModeActionBehaviour.ItemExisitsCopyBehaviour == ItemExistsCopyBehaviour.KeepBoth)
                            {
                                // Example: if "note.pdf" exists, the download goes to
                                // "note(1).pdf", or to "note(2).pdf" when that name is taken as
                                // well.
                                attachmentPathInFs = GetKeepBothFilePath(attachmentPathInFs);
                                fsAttachment = await FetchAndCreateAttachment(list, attachment, migrationItem, attachmentPathInFs, Path.Combine(destAttachmentPath, Convert.ToString(attachment.ItemId)), srcWeb.SiteUrl);
                            }
                            else
                            {
                                migrationItem.Action = MigrateAction.MigrateContent;
                                migrationItem.Details = "Attachment " + attachment.Name + " is already available";
                                migrationItem.Status = ItemMigrationStatus.BestEfforts;
                                // The existing file is treated as exported, so its path still
                                // reaches the workbook.
                                fsAttachment = new SKFile() { ItemId = Convert.ToString(attachment.ItemId), FileSystemFileUrls = new List<string>() { attachmentPathInFs } };
                            }
                        }

                        // A null result means the download failed and the entry already says so.
                        // No path is recorded for it.
                        if (fsAttachment != null)
                        {
                            // Paths for the same item id are grouped. An item with two attachments
                            // yields one SKFile with two paths, which the workbook joins with
                            // ";#".
                            if (fsAttachments.Any(file => file.ItemId.Equals(Convert.ToString(attachment.ItemId))))
                            {
                                var file = fsAttachments.FirstOrDefault(fl => fl.ItemId.Equals(Convert.ToString(attachment.ItemId)));
                                file?.FileSystemFileUrls.Add(attachmentPathInFs);
                            }
                            else fsAttachments.Add(new SKFile() { ItemId = Convert.ToString(attachment.ItemId), FileSystemFileUrls = new List<string>() { attachmentPathInFs } });
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation propagates, but the finally block still saves this
                        // attachment's entry first.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        MigrationConfig.Logger.LogException(ex, "");
                        migrationItem.Details = "Exporting of '" + attachment.Name + "' List Attachment Failed. Error Details : \"" + ex.Message + "\"";
                        migrationItem.Status = ItemMigrationStatus.NotMigrated;
                    }
                    finally
                    {
                        // Each attachment gets exactly one report entry, whatever the outcome.
                        MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = migrationItem, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                    }
                }
            }
            return fsAttachments;
        }

        private void CreateFileFromStream(byte[] byteArray, string filePath, string parentFolderPath)
        {
            var folderPath = Path.GetDirectoryName(filePath);
            CreateDirectoryIfNotExists(folderPath, parentFolderPath);
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                stream.Write(byteArray, 0, byteArray.Length);
            }
        }

        /// <summary>
        /// Returns filePath unchanged when it is free. Otherwise "(n)" is appended before the
        /// extension, counting up from 1 until a name is free. Example: with "plan.docx" and
        /// "plan(1).docx" present, the result is "plan(2).docx".
        /// </summary>
        private string GetKeepBothFilePath(string filePath)
        {
            int count = 1;
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
            string fileExtension = Path.GetExtension(filePath);
            var directoryName = Path.GetDirectoryName(filePath);
            var fileNameWithExtension = filePath;

            while (File.Exists(fileNameWithExtension))
            {
                string newFileName = $"{fileNameWithoutExtension}({count++})";
                fileNameWithExtension = Path.Combine(directoryName, newFileName + fileExtension);
            }
            return fileNameWithExtension;
        }

        /// <summary>
        /// Picks the next "(n)" suffix for an item URL that already appears in the workbook. Only
        /// the longest existing path is inspected: if it ends with itemPath followed by "(n)", n+1
        /// is used, otherwise "(1)". Example: existing "Doc" and "Doc(1)" give "Doc(2)", and "Doc"
        /// alone gives "Doc(1)". existingPaths must not be empty because Last throws; the caller
        /// passes at least the clashing path.
        /// </summary>
        private string GetKeepBothItemPath(string itemPath, List<string> existingPaths)
        {
            var maxPath = existingPaths.OrderBy(it => it.Length).Last();

            if (Regex.Match(maxPath, itemPath + "[(](\\d+)[)]$").Success)
            {
                var firstIndex = maxPath.LastIndexOf('(');
                var lastIndex = maxPath.LastIndexOf(')');
                var val = Convert.ToInt32(maxPath.Substring(firstIndex + 1, lastIndex - firstIndex - 1)) + 1;
                return string.Format("{0}({1})", itemPath, val);
            }
            else
            {
                return itemPath + "(1)";
            }
        }

        /// <summary>
        /// Downloads one attachment to attachmentPath and fills migrationItem with size, details
        /// and status. Returns an SKFile for the written path on success. On failure it returns
        /// null and leaves the failure details in migrationItem.
        /// </summary>
        private async Task<SKFile> FetchAndCreateAttachment(SKListOrLibrary list, SKAttachment attachment, TransferredItem migrationItem, string attachmentPath, string parentFolderPath, string srcSiteUrl)
        {
            // The site URL is cut from the attachment URL to give a site-relative path, with
            // leading slashes removed. A null URL stays null.
            var attachmentFileName = attachment.Url?.Replace(list.SiteUrl, string.Empty, false, true)?.TrimStart('/') ?? attachment.Url;
            using (var listFileHelper = MigrationBaseFactory.GetInstance<ISKListFileHelper>())
            {
                var document = await listFileHelper.GetFileDocumentInfo(new SKFileInfo() { RelativeUrl = attachmentFileName, Version = string.Empty, VersionNumber = string.Empty }, srcSiteUrl, new FileExportParams() { FilePath = attachmentPath, ParentFolderPath = parentFolderPath }, true);
                // Success requires both a result and a cleared IsException flag. A null result
                // gives details ending in an empty message.
                if (document != null && !document.IsException)
                {
                    migrationItem.Size = document.FileSize;
                    migrationItem.Details = "Export Successful";
                    migrationItem.Status = ItemMigrationStatus.Migrated;
                    return new SKFile() { ItemId = Convert.ToString(attachment.ItemId), FileSystemFileUrls = new List<string>() { attachmentPath } };
                }
                else
                {
                    migrationItem.Details = "Exporting of list attachment '" + attachment.Name + "' failed. Error details : " + document?.Message;
                    migrationItem.Status = ItemMigrationStatus.NotMigrated;
                }
            }
            return null;
        }

        /// <summary>
        /// Exports a library in batches instead of loading every item at once. It computes the item
        /// id range, reads the list fields once, then keeps asking for the next batch and exporting
        /// it through ExportLibraryData. It stops when a batch comes back null or empty. Any
        /// exception is logged and rethrown to the caller.
        /// </summary>
        private async Task ExportLargeLibrary(SKListOrLibrary library, string currentDestinationPath, SKWebInfo srcWeb)
        {
            var template = new SKMigrationTemplate()
            {
                SilentModeActionBehaviour = ExportOptions.SilentModeActionBehaviour,
                ListCopyOption = new ListCopyOption()
                {
                    AdvancedFilterType = ExportOptions.AdvancedFilterType,
                    CAMLQuery = ExportOptions.CAMLQuery,
                    CanIncludeMissingFolders = ExportOptions.CanIncludeMissingFolders,
                    FilterByRangeType = ExportOptions.FilterByRangeType,
                    FilterRangeEndDate = ExportOptions.FilterRangeEndDate,
                    FilterRangeStartDate = ExportOptions.FilterRangeStartDate,
                    IsFilterByRangeEnabled = ExportOptions.IsFilterByRangeEnabled,
                    ListUrl = library.Url,
                    IsLimitEnabled = ExportOptions.IsLimitEnabled,
                    CanMigrateListAndLibraries = ExportOptions.CanMigrateLibraries
                }
            };

            try
            {
                // Starts at the smallest item id, with the largest id as the upper bound and no
                // collection position.
                var listItemPostion = await GetListItemPosition(library);
                using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
                {
                    var listFields = await listHelper.GetListFields(library, library.SiteUrl, MigrationConfig.SourceConnection, true);
                    // listItemPostion is never reassigned here, so moving through the list depends
                    // on GetLargeListItemsByBatch updating that object between calls.
                    while (true)
                    {
                        using (var listItemHelper = MigrationBaseFactory.GetInstance<ISKListItemHelper>())
                        {
                            var listItems = await listItemHelper.GetLargeListItemsByBatch(library, ExportOptions, listItemPostion, template, listFields);
                            if (listItems == null || listItems.Count == 0)
                            {
                                break;
                            }
                            // Each batch runs the full folder, file and metadata passes, so with
                            // metadata enabled every batch writes its own workbook.
                            await ExportLibraryData(listItems, library, currentDestinationPath, srcWeb);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogException(ex, "While exporting data following exception occurred: ");
                throw;
            }
        }

        /// <summary>
        /// Reads the smallest and largest item ids of the library on a worker thread and wraps them
        /// as the starting batch position.
        /// </summary>
        private async Task<SKListItemPosition> GetListItemPosition(SKListOrLibrary library)
        {
            using (var listItemHelper = MigrationBaseFactory.GetInstance<ISKListItemHelper>())
            {
                var minMaxItem = await Task.Run(() => listItemHelper.GetMinAndMaxItemId(MigrationConfig.SourceConnection, library.SiteUrl, library.Id));
                return new SKListItemPosition() { startId = minMaxItem.Item1, MaxIDInList = minMaxItem.Item2, ListItemCollectionPosition = null };
            }
        }

        /// <summary>
        /// Libraries with more than SKConstant.ExportLargeItemLimit items take the batched path
        /// when chunk-wise export is on. Smaller libraries, or every library when the option is
        /// off, are read in one call with the filter options and exported in one pass.
        /// </summary>
        private async Task ExportLibrary(SKListOrLibrary srcLibrary, string currentDestinationPath, SKWebInfo srcWeb)
        {
            if (ExportOptions.CanExportChunkwise && srcLibrary.ItemCount > SKConstant.ExportLargeItemLimit)
            {
                await ExportLargeLibrary(srcLibrary, currentDestinationPath, srcWeb);
                return;
            }
            List<XmlNode> listItems = new List<XmlNode>();
            MigrationConfig.NotifyProgress($"Fetching files and folders of '{srcLibrary.Title}'");
            using (var exportFileToFs = MigrationBaseFactory.GetInstance<ISKExportFileToFS>())
            {
                var sKMigrationTemplate = new SKMigrationTemplate()
                {
                    ListCopyOption = new ListCopyOption()
                    {
                        AdvancedFilterType = ExportOptions.AdvancedFilterType,
                        IsFilterByRangeEnabled = ExportOptions.IsFilterByRangeEnabled,
                        FilterByRangeType = ExportOptions.FilterByRangeType,
                        FilterRangeStartDate = ExportOptions.FilterRangeStartDate,
                        FilterRangeEndDate = ExportOptions.FilterRangeEndDate,
                        CAMLQuery = ExportOptions.CAMLQuery,
                        CanIncludeMissingFolders = ExportOptions.CanIncludeMissingFolders
                    }
                };
                // Reads the schema of every item, folders and files alike, in one list;
                // ExportLibraryData separates them.
                listItems = await Task.Run(() => exportFileToFs.GetSchemaOfAllItemsinLibrary(srcLibrary, sKMigrationTemplate));
                MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
            }
            // No source folder is passed, so paths are built relative to the library root.
            await ExportLibraryData(listItems, srcLibrary, currentDestinationPath, srcWeb);
        }

        /// <summary>
        /// Public entry for exporting chosen items rather than whole objects. It resolves the list
        /// or library by id, then fetches only the selected ids within srcFolderUrl and viewId
        /// under the current filter options. Libraries go to ExportLibraryData with the folder URL,
        /// so paths stay relative to that folder; lists go to ExportListData. An unresolvable list
        /// throws to the caller instead of being reported.
        /// </summary>
        public async Task ExportSelectedContent(List<string> srcItemIDs, Resource resource, string srcFolderUrl, string viewId, SKWebInfo srcWeb, string currentDestinationPath)
        {
            SKListOrLibrary srcListOrLibrary;
            using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
            {
                if ((srcListOrLibrary = await listHelper.GetListById(SKHelper.ParseGuid(resource.ID), MigrationConfig.SourceConnection, resource.SiteUrl)) == null)
                {
                    throw new Exception($"Unable to fetch '{resource.Name}' {resource.NodeType} from web {resource.SiteUrl}");
                }
            }

            MigrationConfig.NotifyProgress($"Fetching the selected items from '{srcListOrLibrary.Title}'");
            List<XmlNode> itemsSchema;
            using (var exportFileToFs = MigrationBaseFactory.GetInstance<ISKExportFileToFS>())
            {
                // Filter dates are passed here as strings, unlike the DateTime values used in the
                // other templates.
                var increamentalCheck = new IncreamentalCheck()
                {
                    AdvancedFilterType = ExportOptions.AdvancedFilterType,
                    IsFilterByRangeEnabled = ExportOptions.IsFilterByRangeEnabled,
                    FilterByRangeType = ExportOptions.FilterByRangeType,
                    FilterRangeStartDate = ExportOptions.FilterRangeStartDate.ToString(),
                    FilterRangeEndDate = ExportOptions.FilterRangeEndDate.ToString(),
                    CAMLQuery = ExportOptions.CAMLQuery,
                    CanIncludeMissingFolders = ExportOptions.CanIncludeMissingFolders
                };

                itemsSchema = await Task.Run(() => exportFileToFs.GetSchemaOfSelectedItemsInList(srcItemIDs, srcListOrLibrary, srcFolderUrl, viewId, increamentalCheck));
            }
            MigrationConfig.CancellationToken.ThrowIfCancellationRequested();

            if (resource.NodeType == SharePointSiteObject.Library)
            {
                await ExportLibraryData(itemsSchema, srcListOrLibrary, currentDestinationPath, srcWeb, srcFolderUrl);
                return;
            }
            await ExportListData(itemsSchema, srcListOrLibrary, currentDestinationPath, srcWeb);
        }

        /// <summary>
        /// Writes a library's items in three passes: folders, then files, then an Excel workbook if
        /// metadata preservation is on. Items without an ows_ID are dropped from the folder and
        /// file passes. srcFolderUrl, when given, is removed from file paths so selected content
        /// starts at that folder.
        /// </summary>
        private async Task ExportLibraryData(List<XmlNode> listItems, SKListOrLibrary library, string currentDestinationPath, SKWebInfo srcWeb, string srcFolderUrl = null)
        {
            //============ LIST FOLDERS ==============
            MigrationConfig.NotifyProgress($"Exporting folders of '{library.Title}' {library.SPSiteObject} started");
            MigrationConfig.Logger.LogInfoMessage("ExportLibrary: Prepairing of Folders Started (ExportFolders)");
            // Sorting by the number of '/' in ows_FileRef puts parents before children, because a
            // folder is only created when its parent exists. Example: "Docs/A" (one slash) is
            // created before "Docs/A/B" (two).
            var foldersOnly = listItems.Where(it => !string.IsNullOrEmpty(it.Attributes?["ows_ID"]?.Value) && MigrationHelper.IsFolder(it)).OrderBy(it => it.Attributes?["ows_FileRef"]?.Value?.Count(c => c.Equals('/'))).ToList();

            // ExportFolders is synchronous, so Task.Run moves the directory work off the calling
            // thread.
            await Task.Run(() => ExportFolders(foldersOnly, currentDestinationPath, library));
            MigrationConfig.Logger.LogInfoMessage("ExportLibrary: PrePairing of Folders Completed (ExportFolders)");
            MigrationConfig.CancellationToken.ThrowIfCancellationRequested();

            //============ LIST FILES ==============
            MigrationConfig.NotifyProgress($"Exporting files of '{library.Title}' {library.SPSiteObject} started");

            MigrationConfig.Logger.LogInfoMessage("ExportLibrary : Prepairing of Files Started(EportFiles)");
            var fileOnly = listItems.Where(it => !string.IsNullOrEmpty(it.Attributes?["ows_ID"]?.Value) && !MigrationHelper.IsFolder(it)).OrderBy(it => it.Attributes?["ows_FileRef"]?.Value?.Count(c => c.Equals('/'))).ToList();

            // ExportFiles returns a task that Task.Run unwraps, so every file is done before the
            // metadata export starts.
            await Task.Run(() => ExportFiles(fileOnly, currentDestinationPath, library, srcFolderUrl));
            MigrationConfig.Logger.LogInfoMessage("ExportLibrary: Exporting Files Completed (ExportFiles)");
            MigrationConfig.CancellationToken.ThrowIfCancellationRequested();

            //============ LIST FILES METADATA ==============
            if (ExportOptions.IsPreserveMetaData)
            {
                MigrationConfig.NotifyProgress($"Exporting MetaData of '{library.Title}' {library.SPSiteObject} to Excel started");
                MigrationConfig.Logger.LogInfoMessage("ExportLibrary: Exporting Files and Folders Metadata has been Started (ExportListToExcel)");

                // With content export, an empty item set means there is nothing to write. Without
                // it, a set of one item or fewer also counts as empty. The entry is reported and
                // the workbook is skipped.
                if (ExportOptions.IsContent && listItems.Count == 0 || (!ExportOptions.IsContent && listItems.Count <= 1))
                {
                    var logItem = MigrationHelper.CreateItemDetails(library.Title, SKConstant.SiteObjectTypes[SharePointSiteObject.List], SharePointSiteObject.List, MigrationConfig, srcWeb.SiteUrl, currentDestinationPath, library.Id, Guid.Empty, library.AbsoluteUrl, string.Empty, srcWeb.WebId, string.Empty);
                    logItem.Status = ItemMigrationStatus.NotMigrated;
                    logItem.Details = "No items found in the source library '" + library.Title + "' to export";
                    MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = logItem, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                    return;
                }

                // Content exports put the workbook at ExportOptions.MetaDataFilePath. Otherwise it
                // goes into a "_metainfo_" folder inside the library's cleaned-title folder.
                var desPath = ExportOptions.MetaDataFilePath;
                var parentfolder = currentDestinationPath;
                if (!ExportOptions.IsContent)
                {
                    var srcfilePath = SKHelper.ReplaceSpecialChar(library.Title, ExportOptions.ReplaceWith) ?? "";
                    // Example: cleaned title "Docs" under destination "Out" gives
                    // "Out\Docs\_metainfo_", unless the length limit moves it under
                    // LimitExceededPath.
                    var metadatFolderDetails = CheckForUrlLimit(srcfilePath + "\\_metainfo_", currentDestinationPath);
                    desPath = metadatFolderDetails.Item2;
                    parentfolder = metadatFolderDetails.Item1;
                    CreateDirectoryIfNotExists(desPath, parentfolder);
                }
                // The metadata pass receives every item, including rows without an ows_ID that the
                // file and folder passes dropped.
                await Task.Run(() => ExportListToExcel(listItems, library, desPath, parentfolder, srcWeb));
                MigrationConfig.Logger.LogInfoMessage("ExportLibrary: Exporting Files and Folders Metadata has been Completed (ExportListToExcel)");
            }
        }

        /// <summary>
        /// Exports files in batches. Items in a batch run concurrently, and the next batch starts
        /// only after all of them finish. The progress bar is shown only when there are files and
        /// is sized to their count.
        /// </summary>
        private async Task ExportFiles(List<XmlNode> listItems, string currentDestinationPath, SKListOrLibrary library, string srcFolderUrl)
        {
            MigrationConfig.NotifyResetProgressbar(new ProgressBarResetEventArgs() { Visibility = listItems.Count > 0 ? Visibility.Visible : Visibility.Collapsed });
            MigrationConfig.NotifyInitializeProgressbar(new ProgressBarInitializer() { TotalItems = listItems.Count });

            foreach (var filesBatch in listItems.Batch(SKHelper.NumberOfTasks(SKConstant.Max_Threads, 1)))
            {
                // Each file runs on the thread pool. A failure inside one file is caught within
                // ExportFileIntoFileSystem, while a cancellation faults the batch and stops later
                // batches.
                var exportFilesTasks = filesBatch.Select(@file => Task.Run(async () => { await ExportFileIntoFileSystem(@file, currentDestinationPath, library, srcFolderUrl); }));
                await Task.WhenAll(exportFilesTasks);
            }
        }

        /// <summary>
        /// Exports one library file, or one output file per kept version when version history is
        /// preserved. Versions are written in concurrent batches. Each version gets a Migrating
        /// entry first and its final entry in finally, so an error in one version does not stop the
        /// others.
        /// </summary>
        private async Task ExportFileIntoFileSystem(XmlNode xmlFile, string currentDestinationPath, SKListOrLibrary library, string srcFolderPath)
        {
            // Checked before any work, outside the per-version handlers, so a cancellation here
            // propagates instead of being reported as a file failure.
            MigrationConfig.CancellationToken.ThrowIfCancellationRequested();

            var cleanListTitle = SKHelper.ReplaceSpecialChar(library.Title, ExportOptions.ReplaceWith);
            // Non-content exports nest files under the cleaned library title, so "/<title>" takes
            // the place of the library URL in the path. Content exports drop the library segment.
            var fileInfos = await GetFileVersions(xmlFile, library, $"{(ExportOptions.IsContent ? string.Empty : "/" + cleanListTitle)}", srcFolderPath);

            foreach (var filesBatch in fileInfos.Batch(SKHelper.NumberOfTasks(SKConstant.Max_Threads, 1)))
            {
                var exportFilesTasks = filesBatch.Select(async @file => await Task.Run(async () =>
                {
                    // With isFolder false, an over-long path falls back through GetFilePath, which
                    // keeps only the file's immediate parent folder under LimitExceededPath.
                    var fileDetails = CheckForUrlLimit(@file.FileVersionUrl, currentDestinationPath, false);
                    // Paths longer than SKConstant.FileSystemPathLimit keep their full location
                    // when the path-limit option is off. The Windows "\\?\" extended-length prefix
                    // lets the file APIs accept them.
                    var parentFolder = fileDetails.Item1.Count() > SKConstant.FileSystemPathLimit && !ExportOptions.IsLimit256 ? $@"\\?\{fileDetails.Item1}" : fileDetails.Item1;
                    var correctedPath = fileDetails.Item2.Count() > SKConstant.FileSystemPathLimit && !ExportOptions.IsLimit256 ? $@"\\?\{fileDetails.Item2}" : fileDetails.Item2;
                    var item = SKHelper.CreateItemDetails(@file.Name, SKConstant.SiteObjectTypes[SharePointSiteObject.File], SharePointSiteObject.File, MigrationConfig, library.SiteUrl, parentFolder, MigrateAction.Create, ItemMigrationStatus.Migrating);
                    item.SourcePath = @file.SourceRelativePath;
                    item.DestinationPath = @file.FileVersionUrl;
                    // The Migrating entry is saved before the download, so the report shows the
                    // file while it is in progress.
                    MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = item, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Update });

                    try
                    {
                        var migrateFile = true;
                        // Replace deletes the existing file before downloading. KeepBoth moves to
                        // a numbered name. Skip marks the entry Skipped and writes nothing.
                        if (File.Exists(correctedPath))
                            switch (ExportOptions.SilentModeActionBehaviour.ItemExisitsCopyBehaviour)
                            {
                                case ItemExistsCopyBehaviour.Skip:
                                    migrateFile = false;
                                    item.Details = "File Exists";
                                    item.Status = ItemMigrationStatus.Skipped;
                                    break;
                                case ItemExistsCopyBehaviour.Replace:
                                    File.Delete(correctedPath);
                                    break;
                                case ItemExistsCopyBehaviour.KeepBoth:
                                    correctedPath = GetKeepBothFilePath(correctedPath);
                                    break;
                            }

                        if (migrateFile)
                        {
                            // The file is written only when the export parent folder exists.
                            // Otherwise it is reported as NotMigrated.
                            if (Directory.Exists(parentFolder))
                            {

                                using (var listFileHelper = MigrationBaseFactory.GetInstance<ISKListFileHelper>())
                                {
                                    // The file's own folder is created here if missing, because a
                                    // file may sit deeper than any folder exported earlier or in
                                    // the selected set.
                                    var fileParentFolder = correctedPath.Substring(0, correctedPath.LastIndexOf("\\"));
                                    if (!Directory.Exists(fileParentFolder))
                                        Directory.CreateDirectory(fileParentFolder);

                                    var document = await listFileHelper.GetFileDocumentInfo(@file, library.SiteUrl, new FileExportParams() { FilePath = correctedPath, ParentFolderPath = fileParentFolder }, true);

                                    // Success requires a result without IsException. A null result
                                    // gives details with an empty message.
                                    if (document != null && !document.IsException)
                                    {
                                        item.Size = document.FileSize;
                                        item.Details = "Export Successful";
                                        item.Status = ItemMigrationStatus.Migrated;
                                    }
                                    else
                                    {
                                        item.Status = ItemMigrationStatus.NotMigrated;
                                        item.Details = "Exporting of '" + @file.Name + "' file failed. Error Details : \"" + document?.Message + "\"";
                                    }
                                }
                            }
                            else
                            {
                                item.Details = "Creation of File at Path '" + correctedPath + "' Failed. Error Details : 'Parent Folder does not exist'";
                                item.Status = ItemMigrationStatus.NotMigrated;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MigrationConfig.Logger.LogException(e, "");
                        item.Details = "Exporting of '" + @file.Name + "' File Failed. Error Details : \"" + e.Message + "\"";
                        item.Status = ItemMigrationStatus.NotMigrated;
                    }
                    finally
                    {
                        // The final state is saved with SaveMode.Silent whether the file was
                        // exported, skipped or failed.
                        MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = item, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Silent });
                    }
                }));
                await Task.WhenAll(exportFilesTasks);
            }
        }

        /// <summary>
        /// Builds the list of files to write for one item. Without version history it holds one
        /// entry named after the item. With version history it holds one entry per non-deleted
        /// version returned by the helper, limited by ExportOptions.Versions. filePath replaces the
        /// library URL segment of each path, and sourceFolderPath, when given, is removed so paths
        /// start at that folder.
        /// </summary>
        private async Task<List<SKFileInfo>> GetFileVersions(XmlNode item, SKListOrLibrary library, string filePath, string sourceFolderPath = null)
        {
            var filesInfo = new List<SKFileInfo>();
            var srcSiteRelativeUrl = SKHelper.GetAbsoultePathFromUrl(library.SiteUrl, DecodeType.Relative);
            var srcFolderUrl = SKHelper.GetAbsoultePathFromUrl(sourceFolderPath, DecodeType.Relative);
            var fileName = MigrationHelper.GetFileNameForSPFolderOrFile(item, false, "");

            if (!ExportOptions.IsPreserveVersionHistory)
            {
                var fileInfo = new SKFileInfo();
                // Strips the site's relative path from FileRef; for a root site, "/" is replaced
                // instead. Example: a FileRef such as "/sites/a/Docs/x.txt" on site "/sites/a"
                // becomes "Docs/x.txt" once the leading slashes are trimmed.
                var relativeUrl = SKHelper.GetFileRefUrl(item).Replace(srcSiteRelativeUrl.Equals("/") ? srcSiteRelativeUrl : srcSiteRelativeUrl.TrimStart('/'), "/", false, true).TrimStart('/');
                // Continuing the example: with library URL "/Docs" and filePath "/Docs", the
                // result is "/Docs/x.txt". With content export filePath is empty, and the result
                // is "/x.txt".
                var fileVersionUrl = relativeUrl.TrimStart('/').Replace(library.Url.TrimStart('/'), filePath, false, true);

                fileInfo.AbsoluteUrl = relativeUrl.TrimStart('/').Replace(library.Url.TrimStart('/'), filePath, false, true);

                var version = string.Empty;
                if (sourceFolderPath != null)
                {
                    // Reduces the selected folder URL to its path inside the library, so it can be
                    // cut from the output path and files land relative to the selected folder.
                    srcFolderUrl = MigrationHelper.UrlCombine("/", srcFolderUrl.Replace(srcSiteRelativeUrl, string.Empty, false, true));
                    srcFolderUrl = srcFolderUrl.Replace(library.Url, string.Empty, false, true);
                    fileVersionUrl = fileVersionUrl.Replace(srcFolderUrl, string.Empty, false, true);
                }


                fileInfo.Version = version;
                // The item's ows__UIVersion is kept as the version number. Version stays empty, so
                // no suffix is added to the name.
                fileInfo.VersionNumber = Convert.ToString(item.Attributes["ows__UIVersion"]?.Value ?? string.Empty);
                fileInfo.Name = fileName;
                fileInfo.RelativeUrl = relativeUrl;
                fileInfo.FileVersionUrl = fileVersionUrl;
                fileInfo.SourceRelativePath = SKHelper.GetFileRefUrl(item);
                fileInfo.ItemId = item.Attributes["ows_ID"].Value;
                filesInfo.Add(fileInfo);
            }
            else
            {
                MigrationConfig.Logger.LogInfoMessage("GetFileVersions : Fetching of File Versions Started (GetFieldVersions)");
                List<SKVersionLabel> itemVersions;
                using (var versionMigrator = MigrationBaseFactory.GetInstance<ISKVersionMigrator>())
                {
                    // Version labels are fetched per item, one call for each file when version
                    // history is on.
                    itemVersions = await versionMigrator.GetVersionLabels(MigrationConfig.SourceConnection, library.SiteUrl, library.Id, item.Attributes["ows_ID"].Value);
                }

                List<ItemVersionInfo> allitemVersions;
                using (var listItemHelper = MigrationBaseFactory.GetInstance<ISKListItemHelper>())
                {
                    // A Versions value of "0" is passed as 0. Any other value must parse as an
                    // integer, or Convert.ToInt32 throws.
                    allitemVersions = listItemHelper.GetAllItemVersions(itemVersions, true, ExportOptions.Versions == "0" ? 0 : Convert.ToInt32(ExportOptions.Versions), !ExportOptions.IsLimitEnabled);
                }
                MigrationConfig.Logger.LogInfoMessage("GetFileVersions : Fetching of File Versions Completed (GetFieldVersions)");
                MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                var allAvailableVersions = allitemVersions.Where(iv => !iv.IsDeletedVersion);

                // Example: "Plan.v2.docx" gives the base "Plan.v2". A name without a dot is used
                // as it is.
                var fileNameWithoutExtension = fileName.Contains(".") ? fileName.Substring(0, fileName.LastIndexOf(".")) : fileName;
                var versionCount = 1;

                foreach (var itemVersion in allAvailableVersions)
                {
                    var fileInfo = new SKFileInfo();
                    var relativeUrl = SKHelper.GetFileRefUrl(item).Replace(srcSiteRelativeUrl.Equals("/") ? srcSiteRelativeUrl : srcSiteRelativeUrl.TrimStart('/'), "/", false, true).TrimStart('/');
                    var fileVersionUrl = relativeUrl.TrimStart('/').Replace(library.Url.TrimStart('/'), filePath, false, true);

                    fileInfo.AbsoluteUrl = relativeUrl.TrimStart('/').Replace(library.Url.TrimStart('/'), filePath, false, true);
                    var version = string.Empty;
                    fileName = MigrationHelper.GetFileNameForSPFolderOrFile(item, false, "");
                    // Every version except the last in the enumeration gets a "(major.minor)"
                    // suffix, for example "Plan(1.0).docx", in the same folder as the original.
                    // The last version keeps the plain name.
                    if (versionCount != allAvailableVersions.Count())
                    {
                        var fileExtension = fileName.Contains(".") ? fileName.Substring(fileName.LastIndexOf(".")) : String.Empty;
                        version = $"{itemVersion.MajorVersionValue}.{itemVersion.MinorVersionValue}";
                        fileName = fileNameWithoutExtension + "(" + version + ")" + fileExtension;
                        fileVersionUrl = MigrationHelper.UrlCombine(relativeUrl.Substring(0, relativeUrl.LastIndexOf('/')), fileName);
                        fileVersionUrl = fileVersionUrl.TrimStart('/').Replace(library.Url.TrimStart('/'), filePath, false, true);
                    }
                    if (sourceFolderPath != null)
                    {
                        srcFolderUrl = MigrationHelper.UrlCombine("/", srcFolderUrl.Replace(srcSiteRelativeUrl, string.Empty, false, true));
                        srcFolderUrl = srcFolderUrl.Replace(library.Url, string.Empty, false, true);
                        fileVersionUrl = fileVersionUrl.Replace(srcFolderUrl, string.Empty, false, true);
                    }

                    fileInfo.Version = version;
                    // Here the version number comes from the version entry, not from the item's
                    // ows__UIVersion.
                    fileInfo.VersionNumber = Convert.ToString(itemVersion.VersionNumber);
                    fileInfo.Name = fileName;
                    fileInfo.RelativeUrl = relativeUrl;
                    fileInfo.FileVersionUrl = fileVersionUrl;
                    fileInfo.SourceRelativePath = SKHelper.GetFileRefUrl(item);
                    fileInfo.ItemId = item.Attributes["ows_ID"].Value;
                    filesInfo.Add(fileInfo);
                    versionCount++;
                }
            }

            return filesInfo;
        }

        /// <summary>
        /// Recreates library folders as directories in the given order; ExportLibraryData sorts
        /// them so parents come first. Each folder gets a report entry before and after the
        /// attempt. An existing directory is reported as Skipped, and a missing parent as
        /// NotMigrated.
        /// </summary>
        private void ExportFolders(List<XmlNode> folders, string currentDestinationPath, SKListOrLibrary library)
        {
            MigrationConfig.NotifyResetProgressbar(new ProgressBarResetEventArgs() { Visibility = folders.Count > 0 ? Visibility.Visible : Visibility.Collapsed });
            MigrationConfig.NotifyInitializeProgressbar(new ProgressBarInitializer() { TotalItems = folders.Count });

            foreach (var folderItem in folders)
            {
                var cleanListTitle = SKHelper.ReplaceSpecialChar(library.Title, ExportOptions.ReplaceWith);
                // The site path is URL-decoded before PrepareUrl removes it from the folder's
                // FileRef.
                var siteAbsolutePath = Uri.UnescapeDataString(new Uri(library.SiteUrl).AbsolutePath);
                var migratedPath = PrepareUrl(ExportOptions.IsContent, folderItem, siteAbsolutePath, library.Url, cleanListTitle);
                var folderName = MigrationHelper.GetFileNameForSPFolderOrFile(folderItem, false, "");
                // Falls back to ows_Title when no file name can be derived from the item.
                folderName = !string.IsNullOrEmpty(folderName) ? folderName : folderItem.Attributes["ows_Title"]?.Value;
                MigrationConfig.CancellationToken.ThrowIfCancellationRequested();

                var folderDetails = CheckForUrlLimit(migratedPath, currentDestinationPath);
                // Same extended-length prefix rule as for files, except that a path of exactly
                // FileSystemPathLimit characters is prefixed here.
                var parentFolder = folderDetails.Item1.Count() < SKConstant.FileSystemPathLimit || ExportOptions.IsLimit256 ? folderDetails.Item1 : $@"\\?\{folderDetails.Item1}";
                var correctedPath = folderDetails.Item2.Count() < SKConstant.FileSystemPathLimit || ExportOptions.IsLimit256 ? folderDetails.Item2 : $@"\\?\{folderDetails.Item2}";
                var item = MigrationHelper.CreateItemDetails(folderName, SKConstant.SiteObjectTypes[SharePointSiteObject.SharePointFolder], SharePointSiteObject.SharePointFolder, MigrationConfig, library.SiteUrl, parentFolder, Guid.Empty, Guid.Empty, SKHelper.GetFileRefUrl(folderItem), migratedPath);
                // A first entry is saved before the directory is created. The final one follows
                // with SaveMode.Silent after the attempt.
                MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = item, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Update });
                try
                {
                    if (Directory.Exists(parentFolder))
                    {
                        if (!Directory.Exists(correctedPath))
                        {
                            Directory.CreateDirectory(correctedPath);
                            item.Details = "Export Successful";
                            item.Status = ItemMigrationStatus.Migrated;
                        }
                        else
                        {
                            item.Details = "Folder Exists";
                            item.Status = ItemMigrationStatus.Skipped;
                        }
                    }
                    else
                    {
                        item.Details = "Creation of folder with the path '" + correctedPath + "' failed. Error details: Parent folder does not exists.";
                        item.Status = ItemMigrationStatus.NotMigrated;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged and reported per folder, so one bad folder does not
                    // stop the rest.
                    MigrationConfig.Logger.LogException(e, "");
                    item.Details = "Creation of folder with the path '" + correctedPath + "' failed. Error Details : " + e.Message;
                    item.Status = ItemMigrationStatus.NotMigrated;
                }
                MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = item, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Silent });
            }
        }

        /// <summary>
        /// Turns a folder's FileRef into a path relative to the export root. The site path is
        /// removed unless the site is the root. The library URL segment is then replaced by the
        /// cleaned title for non-content exports, or removed for content exports, and the result is
        /// joined onto "/".
        /// </summary>
        private string PrepareUrl(bool isContent, XmlNode item, string siteAbsolutePath, string libraryUrl, string cleanListTitle)
        {
            var folderItemAbsolute = SKHelper.GetFileRefUrl(item);
            if (siteAbsolutePath != "/")
            {
                folderItemAbsolute = MigrationHelper.UrlCombine("/", folderItemAbsolute).Replace(siteAbsolutePath, string.Empty, false, true);
            }
            if (!isContent)
            {
                folderItemAbsolute = MigrationHelper.UrlCombine("/", folderItemAbsolute.Replace(libraryUrl.TrimStart('/'), cleanListTitle, false, true));
            }
            else
            {
                folderItemAbsolute = MigrationHelper.UrlCombine("/", folderItemAbsolute.Replace(libraryUrl.TrimStart('/'), string.Empty, false, true));
            }
            return folderItemAbsolute;
        }

        /// <summary>
        /// Places an over-long file under ExportOptions.LimitExceededPath. If the file's immediate
        /// parent folder already exists there, the file goes inside it; otherwise it lands directly
        /// in LimitExceededPath. Example: "A/B/c.txt" maps to LimitExceededPath/B/c.txt when that B
        /// folder exists, otherwise to LimitExceededPath/c.txt.
        /// </summary>
        public string GetFilePath(string filePath)
        {
            var folderUrls = filePath.Split('/');
            var fileName = folderUrls.LastOrDefault();
            var parentFolderUrl = false;
            if (folderUrls.Length > 1)
            {
                var parentFolder = folderUrls[folderUrls.Length - 2];
                filePath = MigrationHelper.UrlCombine(ExportOptions.LimitExceededPath, parentFolder);
                // Only the last folder name is kept, so deeper structure is flattened in the
                // redirected location.
                parentFolderUrl = Directory.Exists(filePath);
            }

            if (parentFolderUrl) filePath = MigrationHelper.UrlCombine(filePath, fileName);
            else
            {
                filePath = MigrationHelper.UrlCombine(ExportOptions.LimitExceededPath, fileName);
            }

            return filePath;
        }

        /// <summary>
        /// Joins relativeUrl onto the destination and decides where it really goes. Returns the
        /// parent folder to check and the full path, with '/' turned into '\'. When the path-limit
        /// option is on and the joined path is over the limit, both move under LimitExceededPath:
        /// folders keep their full relative path there, and files go through GetFilePath. Otherwise
        /// the parent is the given destination.
        /// </summary>
        private Tuple<string, string> CheckForUrlLimit(string relativeUrl, string currentdestinationPath, bool isFolder = true)
        {
            var correctedPath = MigrationHelper.UrlCombine(currentdestinationPath, relativeUrl);
            if (IsLimitEnabled(correctedPath))
            {
                correctedPath = isFolder ? MigrationHelper.UrlCombine(ExportOptions.LimitExceededPath, relativeUrl) : GetFilePath(relativeUrl);
                correctedPath = correctedPath.Replace("/", "\\");
                return new Tuple<string, string>(ExportOptions.LimitExceededPath, correctedPath);
            }
            else
            {
                correctedPath = correctedPath.Replace("/", "\\");
                return new Tuple<string, string>(currentdestinationPath, correctedPath);
            }
        }

        /// <summary>
        /// True only when the path-limit option is on and the path is longer than
        /// SKConstant.FileSystemPathLimit characters. With the option off, long paths stay where
        /// they are and callers add the extended-length prefix.
        /// </summary>
        private bool IsLimitEnabled(string path)
        {
            return ExportOptions.IsLimit256 && path.Count() > SKConstant.FileSystemPathLimit;
        }

        /// <summary>
        /// Creates a "Libraries" folder under the web folder and exports each library into it. Each
        /// library is fetched again by id from its own site URL. One failing library is reported
        /// with its URL, id and web id, and the loop goes on, while cancellation ends the run.
        /// </summary>
        private async Task ExportLibraries(List<Resource> librariesOnly, Resource resourceWeb, string currentDestinationPath)
        {
            var folderDetails = CheckForUrlLimit("Libraries", currentDestinationPath);
            var parentFolder = folderDetails.Item1;
            var currentDestinationPathForLibrary = folderDetails.Item2;

            CreateDirectoryIfNotExists(currentDestinationPathForLibrary, parentFolder);

            using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
            {
                foreach (var libraryResource in librariesOnly)
                {
                    try
                    {
                        var library = await listHelper.GetListById(SKHelper.ParseGuid(libraryResource.ID), MigrationConfig.SourceConnection, libraryResource.SiteUrl);

                        if (library == null)
                        {
                            throw new Exception("Unable to fetch library " + libraryResource.Name + " from web " + libraryResource.SiteUrl);
                        }

                        MigrationConfig.NotifyProgress($"Exporting of '{libraryResource.Name}' Library Started");
                        MigrationConfig.Logger.LogInfoMessage("ExportLibraries : Export of " + libraryResource.Name + " Library Started (ExportLibrary)");
                        // The source web info is built from the web resource, so report entries
                        // point at this web.
                        await ExportLibrary(library, currentDestinationPathForLibrary, new SKWebInfo { SiteUrl = resourceWeb.Url, SiteName = resourceWeb.Name, WebId = resourceWeb.ID });
                        MigrationConfig.Logger.LogInfoMessage("ExportLibraries : Export of " + libraryResource.Name + " Library Completed (ExportLibrary)");
                        MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        var item = MigrationHelper.CreateItemDetails(libraryResource.Name, SKConstant.SiteObjectTypes[libraryResource.NodeType], libraryResource.NodeType, MigrationConfig, resourceWeb.SiteUrl, parentFolder, SKHelper.ParseGuid(libraryResource.ID), Guid.Empty, SKHelper.GetAbsoultePathFromUrl(SKHelper.UrlCombine(libraryResource.SiteUrl, libraryResource.Url)), parentFolder, resourceWeb.ID);
                        item.Status = ItemMigrationStatus.NotMigrated;
                        item.Details = "Export of '" + libraryResource.Name + "' " + libraryResource.NodeType + " Failed. Error Details : \"" + ex.Message + "\"";
                        MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = item, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                        MigrationConfig.Logger.LogError(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Exports each sub-web through ExportWeb, which recurses further down. Without flattening,
        /// the sub-webs share a "Sub Webs" folder inside currentDestinationPath. With flattening,
        /// they are written straight into currentDestinationPath. A failing sub-web is reported and
        /// the rest continue; cancellation stops all of them.
        /// </summary>
        private async Task ExportSubWebs(List<Resource> subWebs, string currentDestinationPath)
        {
            var currentDestinationPathForSubWebs = ExportOptions.CanAllowFlattenHierarchy ? currentDestinationPath : Path.Combine(currentDestinationPath, "Sub Webs");
            CreateDirectoryIfNotExists(currentDestinationPathForSubWebs, currentDestinationPath);
            foreach (var web in subWebs)
            {
                try
                {
                    MigrationConfig.NotifyProgress($"Exporting of '{web.Name}' Web Started");
                    MigrationConfig.Logger.LogInfoMessage("ExportSubWebs : Export of " + web.Name + " Web Started (ExportWeb)");
                    await ExportWeb(web, currentDestinationPathForSubWebs);
                    MigrationConfig.Logger.LogInfoMessage("ExportSubWebs : Export of " + web.Name + " Web Completed (ExportWeb)");
                    MigrationConfig.CancellationToken.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // The entry has no source path or list id. The web URL is its source site URL
                    // and the sub-webs folder is its destination.
                    var item = CreateTransferredItem(web.Name, web.NodeType, ItemMigrationStatus.NotMigrated, string.Empty, string.Empty, null, string.Empty, web.Url, string.Empty, currentDestinationPathForSubWebs);
                    item.Details = "Export of '" + web.Name + "' Web Failed. Error Details : \"" + ex.Message + "\"";
                    MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = item, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                    MigrationConfig.Logger.LogError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes the items' metadata to a new .xlsx file in desPath: a "Base View" sheet with
        /// every visible field, plus one sheet per list view. The workbook's report entry is saved
        /// once, in finally, and a cancellation propagates only after it is saved.
        /// </summary>
        private async Task ExportListToExcel(List<XmlNode> listItems, SKListOrLibrary sklistOrLib, string desPath, string currentDestinationPath, SKWebInfo srcWeb, List<SKFile> fsFiles = null)
        {
            MigrationConfig.Logger.LogInfoMessage("ExportListToExcel: Migration of Lists to Excel Started");
            // The recorded destination uses the raw title, while the file itself is named after
            // the cleaned title and may be renamed below.
            var migrationItem = MigrationHelper.CreateItemDetails(sklistOrLib.Title, SKConstant.SiteObjectTypes[SharePointSiteObject.List], SharePointSiteObject.List, MigrationConfig, srcWeb.SiteUrl, currentDestinationPath, sklistOrLib.Id, Guid.Empty, sklistOrLib.AbsoluteUrl, desPath + @"\" + sklistOrLib.Title + ".xlsx", "", "");
            migrationItem.Status = ItemMigrationStatus.Migrating;
            try
            {
                // desPath must already exist; a missing folder is reported instead of being
                // created here.
                if (Directory.Exists(desPath))
                {
                    var filePath = SKHelper.ReplaceSpecialChar(sklistOrLib.Title, ExportOptions.ReplaceWith) ?? "";
                    var excelFilePath = Path.Combine(desPath, filePath + ".xlsx");

                    TransferredItem item = null;
                    // A path over the limit falls back to a random four-character name. That
                    // rename is reported as BestEfforts only if the workbook is written.
                    if (excelFilePath.Count() > SKConstant.FileSystemPathLimit)
                    {
                        var randomFileName = MigrationHelper.RandomString(4) + ".xlsx";
                        excelFilePath = Path.Combine(desPath, randomFileName);
                        item = MigrationHelper.CreateItemDetails(sklistOrLib.Title, "MetaData", SharePointSiteObject.File, MigrationConfig, sklistOrLib.SiteUrl, desPath, sklistOrLib.Id, default(Guid?), sklistOrLib.Url, excelFilePath);
                        MigrationHelper.ModifyItemDetails(item, MigrateAction.MigrateContent, ItemMigrationStatus.BestEfforts, $"Meta data File Path Length Exceeds {SKConstant.FileSystemPathLimit} Characters, File {sklistOrLib.Title}.xlsx is renamed to {randomFileName}");
                    }

                    if (!string.IsNullOrEmpty(excelFilePath))
                    {
                        DataTable existingData = null;
                        var duplicate = 1;
                        // An existing workbook is never overwritten. Numbered names built from the
                        // cleaned title are tried until one is free, for example "Tasks(1).xlsx",
                        // then "Tasks(2).xlsx".
                        while (File.Exists(excelFilePath))
                        {
                            excelFilePath = Path.Combine(desPath, string.Format("{0}({1}).xlsx", filePath, duplicate));
                            duplicate++;
                        }

                        using (var listHelper = MigrationBaseFactory.GetInstance<ISKListHelper>())
                        {
                            var listFields = await listHelper.GetListFields(sklistOrLib, srcWeb.SiteUrl, MigrationConfig.SourceConnection, true);
                            // existingData is null here, so the table holds only the current
                            // items.
                            using (var listItemsAsDt = GetListItemDataForExcel(sklistOrLib, listItems, listFields, fsFiles, excelFilePath, currentDestinationPath, srcWeb, existingData))
                            {

                                MigrationConfig.NotifyResetProgressbar(new ProgressBarResetEventArgs() { Visibility = listItemsAsDt.Rows.Count > 0 ? Visibility.Visible : Visibility.Collapsed });
                                MigrationConfig.NotifyInitializeProgressbar(new ProgressBarInitializer() { TotalItems = listItemsAsDt.Rows.Count });

                                // Each list view becomes its own sheet beside the base table.
                                var listViewDetail = await listHelper.GetListViewDetail(MigrationConfig.SourceConnection, srcWeb.SiteUrl, sklistOrLib);
                                var excelDataSet = ExportListItemsAsExcel(excelFilePath, sklistOrLib, listItemsAsDt, listViewDetail);
                                SKResult result;
                                using (var excelGenerator = new ExcelGenerator())
                                {
                                    result = excelGenerator.CreateExcelDocument(excelDataSet, excelFilePath);
                                }
                                string status;
                                if (result.IsSuccess)
                                {
                                    migrationItem.Details = "Export successful";
                                    migrationItem.Status = ItemMigrationStatus.Migrated;
                                    status = $"ExportListToExcel: Migration of '{sklistOrLib.Title}' completed successfully";
                                    // The rename entry is saved only after the workbook has been
                                    // written successfully.
                                    if (item != null) MigrationConfig.NotifyItemTransferred(item, SaveMode.Create);
                                }
                                else
                                {
                                    migrationItem.Details = "Excel creation failed. Error details : " + (result.Message ?? string.Empty);
                                    migrationItem.Status = ItemMigrationStatus.NotMigrated;
                                    status = $"ExportListToExcel: Migration of '{sklistOrLib.Title}' failed";
                                }

                                MigrationConfig.Logger.LogInfoMessage(status);
                            }
                        }
                    }
                }
                else
                {
                    migrationItem.Details = "Creation of folder with path '" + desPath + "' failed. Error details: Parent Folder does not exists.";
                    migrationItem.Status = ItemMigrationStatus.NotMigrated;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                MigrationConfig.Logger.LogError($"ExportListToExcel: Migration of List '{sklistOrLib.Title}' failed. Setting Migration Status to Error in the reports");
                migrationItem.Details = "Exporting metadata of '" + sklistOrLib.Title + "' " + sklistOrLib.SPSiteObject + " to excel failed. Error details : " + ex.Message;
                migrationItem.Status = ItemMigrationStatus.NotMigrated;
                MigrationConfig.Logger.LogException(ex, "");
            }
            finally
            {
                MigrationConfig.Logger.LogInfoMessage($"ExportListToExcel: Updating migrated List '{sklistOrLib.Title}' details in the reports.");
                MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = migrationItem, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
            }
            MigrationConfig.Logger.LogInfoMessage("ExportListToExcel: Migration of Lists to Excel Completed");
        }

        /// <summary>
        /// Builds the "Base View" table from the item XML. The columns, in order, are
        /// DestinationPath for libraries, SourceFilePath for libraries or for lists with exported
        /// attachments, ItemAbsolutePath, each visible field not already added, and IsCheckedOut.
        /// Each item becomes one row unless the clash rule skips it. List items are reported in
        /// pages of 20; library items are not reported here.
        /// </summary>
        private DataTable GetListItemDataForExcel(SKListOrLibrary listOrLib, List<XmlNode> srcItems, List<SKField> srcFields, List<SKFile> fsFiles, string correctedExcelFilePath, string currentDestinationPath, SKWebInfo srcWeb, DataTable existingData)
        {
            // Only lists reset the progress bar here. For libraries, the bar was last set by the
            // file pass.
            if (listOrLib.SPSiteObject == SharePointSiteObject.List)
            {
                MigrationConfig.NotifyResetProgressbar(new ProgressBarResetEventArgs() { Visibility = srcItems.Count > 0 ? Visibility.Visible : Visibility.Collapsed });
                MigrationConfig.NotifyInitializeProgressbar(new ProgressBarInitializer() { TotalItems = srcItems.Count });
            }
            using (var srcDataTable = new DataTable("Base View"))
            {
                if (listOrLib.SPSiteObject == SharePointSiteObject.Library) srcDataTable.Columns.Add(SKConstant.DestinationPath);

                //Ignore source file path when list is migrated without SPSiteObject, so that we will not have source file path column in the excel file.
                if ((fsFiles != null && fsFiles.Count > 0) || listOrLib.SPSiteObject == SharePointSiteObject.Library)
                {
                    srcDataTable.Columns.Add(SKConstant.SourceFilePath);
                }
                srcDataTable.Columns.Add(SKConstant.ItemAbsolutePath);

                // Hidden fields are left out, and a field whose internal name matches a column
                // already added is not added twice.
                foreach (var field in srcFields.Where(srcField => !srcField.Hidden && !srcDataTable.Columns.Contains(srcField.InternalName)))
                    srcDataTable.Columns.Add(field.InternalName);

                srcDataTable.Columns.Add("IsCheckedOut");
                // Locale 1033 is used when the list reports 0. The value is passed to
                // FillDataRowForExport.
                var LCID = 1033;
                if (listOrLib.Locale != 0) LCID = listOrLib.Locale;

                // A null item list yields a table with headers only.
                if (srcItems == null) return srcDataTable;

                var pageItems = new List<TransferredItem>();

                // When earlier rows are supplied, their column names are mapped to this table's
                // encoded names before merging, so matching columns line up.
                if (existingData != null)
                {
                    foreach (DataColumn item in existingData.Columns)
                    {
                        string columnName = SKHelper.EncodeFieldName(item.ColumnName);
                        if (srcDataTable.Columns.Contains(columnName))
                        {
                            existingData.Columns[item.ColumnName].ColumnName = srcDataTable.Columns[columnName].ColumnName;
                        }
                    }
                    srcDataTable.Merge(existingData);
                }

                foreach (var srcItem in srcItems)
                {
                    // Nodes without attributes are skipped without a report entry.
                    if (srcItem?.Attributes == null) continue;
                    var dataRow = srcDataTable.NewRow();
                    var absoluteUrl = SKHelper.GetFileRefUrl(srcItem);
                    var spSiteObject = MigrationHelper.GetSpSiteObject(srcItem, listOrLib);
                    var item = MigrationHelper.CreateItemDetails(srcItem.Attributes["ows_Title"] != null ? srcItem.Attributes["ows_Title"].Value : string.Empty, SKConstant.SiteObjectTypes[spSiteObject], spSiteObject, MigrationConfig, listOrLib.SiteUrl, currentDestinationPath, listOrLib.Id, null, absoluteUrl, correctedExcelFilePath, srcWeb.WebId, string.Empty);
                    item.SourceSiteName = srcWeb.SiteName;
                    try
                    {
                        // The stored path is absolute, made from the site's domain and the item's
                        // FileRef.
                        var itemAbsoluteUrl = SKHelper.UrlCombine(SKHelper.GetDomianUrl(listOrLib.SiteUrl), absoluteUrl);

                        var migrateItem = true;

                        // Duplicate detection compares ItemAbsolutePath with the rows already in
                        // the table, including rows added earlier in this loop, so two items that
                        // resolve to the same URL clash.
                        if (srcDataTable.Rows.Count > 0)
                        {
                            var itemsExist = srcDataTable.AsEnumerable().Where(r => r.Field<string>(SKConstant.ItemAbsolutePath ?? "") == (itemAbsoluteUrl ?? "")).ToArray();
                            if (itemsExist.Length != 0)
                            {
                                switch (ExportOptions.SilentModeActionBehaviour.ItemExisitsCopyBehaviour)
                                {
                                    case ItemExistsCopyBehaviour.Skip:
                                        migrateItem = false;
                                        item.Details = "Item already exists in destination";
                                        item.Status = ItemMigrationStatus.Skipped;
                                        break;
                                    case ItemExistsCopyBehaviour.Replace:
                                        // For a row in the Added state, DataRow.Delete removes it
                                        // from the table outright, and the new row is then added
                                        // in its place.
                                        itemsExist[0].Delete();
                                        break;
                                    case ItemExistsCopyBehaviour.KeepBoth:
                                        // Gathers every path that contains this URL, ignoring
                                        // case, so GetKeepBothItemPath can pick the next free
                                        // suffix.
                                        var existingPaths = srcDataTable.AsEnumerable().Select(r => r.Field<string>(SKConstant.ItemAbsolutePath ?? "")).ToList().Where(it => it.Contains(itemAbsoluteUrl, StringComparison.InvariantCultureIgnoreCase)).ToList();
                                        itemAbsoluteUrl = GetKeepBothItemPath(itemAbsoluteUrl, existingPaths);
                                        break;
                                }
                            }
                        }

                        if (migrateItem)
                        {
                            // A checkout is marked true whenever ows_CheckoutUser holds a value.
                            dataRow["IsCheckedOut"] = !string.IsNullOrEmpty(srcItem.Attributes["ows_CheckoutUser"]?.Value);
                            if (listOrLib.SPSiteObject == SharePointSiteObject.Library)
                            {
                                dataRow[SKConstant.DestinationPath] = SKHelper.GetFileLeafRefUrl(srcItem);
                                // The source file path points at where the file was written:
                                // destination, raw library title, then FileLeafRef, with '/'
                                // turned into '\'.
                                dataRow[SKConstant.SourceFilePath] = (currentDestinationPath + "\\" + listOrLib.Title + "\\" + SKHelper.GetFileLeafRefUrl(srcItem)).Replace(@"/", @"\");
                            }
                            else if (fsFiles != null && fsFiles.Count > 0)
                            {
                                var fileItem = fsFiles.FirstOrDefault(fs => fs.ItemId.Equals(srcItem.Attributes?["ows_ID"]?.Value));
                                if (fileItem != null)
                                {
                                    // Several attachment paths for one item are joined with ";#".
                                    dataRow[SKConstant.SourceFilePath] = string.Join(";#", fileItem.FileSystemFileUrls);
                                }
                            }

                            dataRow[SKConstant.ItemAbsolutePath] = itemAbsoluteUrl;
                            // Field values are filled last, after the path columns above are set.
                            MigrationHelper.FillDataRowForExport(srcFields, srcItem, dataRow, srcDataTable, LCID);
                            srcDataTable.Rows.Add(dataRow);
                            item.Action = MigrateAction.MigrateContent;
                            item.Status = ItemMigrationStatus.Migrated;
                            item.Details = "Export Successful";
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed row is not added, and its entry is marked NotMigrated.
                        item.Action = MigrateAction.MigrateContent;
                        item.Status = ItemMigrationStatus.NotMigrated;
                        item.Details = "Export Failed : " + ex.Message;
                    }
                    finally
                    {
                        // Every entry gets the fixed list item size, whatever its outcome.
                        item.Size = SKConstant.ListItemSize;
                        if (listOrLib.SPSiteObject == SharePointSiteObject.List)
                        {
                            pageItems.Add(item);
                            // List entries are flushed in pages of 20. The remainder is sent after
                            // the loop.
                            if (pageItems.Count == 20)
                            {
                                MigrationConfig.NotifyItemTransferred(pageItems, SaveMode.Create);
                                pageItems = new List<TransferredItem>();
                            }
                        }
                    }
                }
                if (pageItems.Count > 0) MigrationConfig.NotifyItemTransferred(pageItems, SaveMode.Create);
                return srcDataTable;
            }
        }

        private string GetCorrectedExcelFilePath(string excelFilePath)
        {
            if (File.Exists(excelFilePath))
            {
                switch (ExportOptions.SilentModeActionBehaviour.ItemExisitsCopyBehaviour)
                {
                    case ItemExistsCopyBehaviour.Replace:
                        File.Delete(excelFilePath);
                        break;
                    case ItemExistsCopyBehaviour.KeepBoth:
                        excelFilePath = GetKeepBothFilePath(excelFilePath);
                        break;
                }
            }
            return excelFilePath;
        }

        /// <summary>
        /// Assembles the workbook data set: the base table first, then one table per view holding
        /// only that view's fields, copied row by row from the base table. A view that fails is
        /// reported as NotMigrated and skipped, and the other sheets are still produced.
        /// </summary>
        private DataSet ExportListItemsAsExcel(string excelFilePath, SKListOrLibrary skListOrLib, DataTable listItemsAsDt, List<SKListViewDetail> listViewsDetail)
        {
            var dataSet = new DataSet();
            dataSet.Tables.Add(listItemsAsDt);
            List<string> viewNames = new List<string>();
            foreach (var listView in listViewsDetail)
            {
                string finalSheetName = GetCorrectedExcelSheetName(listView.ViewName, viewNames);
                // The name is reserved before the sheet is built, so a later view cannot take it
                // even if this one fails.
                viewNames.Add(finalSheetName);
                try
                {
                    using (var listViewData = new DataTable(finalSheetName))
                    {
                        foreach (string field in listView.ViewFields)
                        {
                            listViewData.Columns.Add(field);
                        }

                        foreach (DataRow item in listItemsAsDt.Rows)
                        {
                            var dr = listViewData.NewRow();
                            foreach (string viewField in listView.ViewFields)
                                if (listViewData.Columns.Contains(viewField) && listItemsAsDt.Columns.Contains(viewField)) dr[viewField] = item[viewField];
                            listViewData.Rows.Add(dr);
                        }
                        dataSet.Tables.Add(listViewData);
                    }
                }
                catch (Exception ex)
                {
                    var item = MigrationHelper.CreateItemDetails(finalSheetName, SKConstant.SiteObjectTypes[SharePointSiteObject.SharePointView], SharePointSiteObject.SharePointView, MigrationConfig, string.Empty, excelFilePath, skListOrLib.Id, Guid.Empty, skListOrLib.Url, excelFilePath, "", "");
                    item.Status = ItemMigrationStatus.NotMigrated;
                    item.Details = "Unable to prepare data for the list view '" + finalSheetName + "' to export. Error details : " + ex.Message;
                    MigrationConfig.NotifyItemTransferred(new TransferredItemSaveEventArgs { Item = item, ReportId = MigrationConfig.Report.Id, SaveMode = SaveMode.Create });
                    MigrationConfig.Logger.LogError(ex.Message);
                }
            }
            return dataSet;
        }

        /// <summary>
        /// Turns a view name into a valid, unique sheet name. An empty name becomes "_", special
        /// characters become "_", and the name is cut to 31 characters. A clash with an earlier
        /// sheet or with "History" adds "(n)", counting from 1. Example: a second "All Items" view
        /// becomes "All Items(1)".
        /// </summary>
        private string GetCorrectedExcelSheetName(string sheetName, List<string> viewNames)
        {
            //Excel sheet names can't contain [ ] * ? / \ or :
            //Excel sheet names can't be "History".
            int dup = 1;
            if (string.IsNullOrEmpty(sheetName)) sheetName = "_" + sheetName;
            sheetName = sheetName.ReplaceExcelSheetSpecialCharacters("_");
            if (sheetName.Length > 31) sheetName = sheetName.Substring(0, 31);
            // Both checks ignore case, so "history" and "HISTORY" are renamed as well.
            if (viewNames.Any(sh => sh.Equals(sheetName, StringComparison.InvariantCultureIgnoreCase)) || sheetName.Equals("History", StringComparison.InvariantCultureIgnoreCase))
            {
                string tempSheetName = string.Format("{0}({1})", sheetName, dup++);
                while (viewNames.Any(sh => sh.Equals(tempSheetName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    tempSheetName = string.Format("{0}({1})", sheetName, dup++);
                }
                sheetName = tempSheetName;
            }

            return sheetName;
        }

        /// <summary>
        /// Builds a report entry directly rather than through MigrationHelper. It stamps the run's
        /// report id, the current time and "File System" as the destination site name. The list id
        /// is stored as a string, which is empty when the id is null.
        /// </summary>
        private TransferredItem CreateTransferredItem(string title, SharePointSiteObject spSiteObject, ItemMigrationStatus status, string sourcePath, string destinationPath, Guid? srcListId, string srcSiteName, string srcSiteUrl, string srcWebId, string destinationSiteUrl)
        {
            var transferredItem = new TransferredItem
            {
                SessionId = MigrationConfig.Report.Id,
                Action = MigrateAction.MigrateContent,
                Date = DateTime.Now,
                Title = title,
                Type = spSiteObject.GetEnumDescription(),
                SourcePath = sourcePath,
                DestinationPath = destinationPath,
                SourceListId = Convert.ToString(srcListId),
                SourceSiteName = srcSiteName,
                DestinationSiteName = "File System",
                SourceSiteUrl = srcSiteUrl,
                SourceWebId = srcWebId,
                DestinationSiteUrl = destinationSiteUrl,
                Status = status,
                SPObject = spSiteObject
            };
            return transferredItem;
        }
    }
}
