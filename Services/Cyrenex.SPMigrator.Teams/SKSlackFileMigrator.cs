/*
 * Copies Slack files into one SharePoint library of the destination. The list is resolved once
 * from the run's destination connection and the library's site, and a single target folder is
 * picked before any download. One Slack client then serves every file: each file is downloaded,
 * saved and reported in turn. A failing file gets an error row and the loop goes on, while
 * cancellation ends the whole run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Slack;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Slack;
using Cyrenex.SPMigrator.Teams.Contracts;
using Cyrenex.SPMigrator.Teams.Helper;
using SharePointHost;

namespace Cyrenex.SPMigrator.Teams
{
    /// <summary>
    /// Slack files into a team: each file is downloaded with the Slack connection's token and
    /// saved in the team site's library, one report row a file.
    /// </summary>
    public class SKSlackFileMigrator : TeamsMigratorBase, ISKSlackFileMigrator
    {
        public SKSlackFileMigrator(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task MigrateContent(List<SlackFileInfo> files, SlackMigrationInfo slackMigrationInfo, SKListOrLibrary library, string folderUrl, SKChannel channel)
        {
            // A null library is rejected before any SharePoint or Slack request is made.
            if (library == null)
                throw new ArgumentException("The team has no library to receive the files.", nameof(library));
            var list = SharePointRequest.List(SharePointRequest.Web(OMigrationConfigPackage?.DestinationConnection, library.SiteUrl), library);
            // The folder is chosen once, so every file in this call lands in the same folder.
            string folder = Folder(list, folderUrl, channel);
            using (var slack = new SlackClient(slackMigrationInfo.SlackConnection))
            {
                // A null file list saves nothing and reports nothing.
                foreach (var file in files ?? new List<SlackFileInfo>())
                {
                    // Cancellation is checked between files, so a download already in progress
                    // finishes before the run stops.
                    OMigrationConfigPackage?.CancellationToken.ThrowIfCancellationRequested();
                    // Title is used only when Name is empty, and Id only when Title is null. For
                    // example, Name "" and Title "Q3 plan" give "Q3 plan".
                    string name = string.IsNullOrEmpty(file.Name) ? file.Title ?? file.Id : file.Name;
                    string destination = folder + "/" + name;
                    try
                    {
                        // The size is counted and the success row written only after SaveFile
                        // returns.
                        list.SaveFile(destination, slack.DownloadFile(file), "Migrated from Slack");
                        OMigrationConfigPackage?.SetItemSize(file.Size);
                        // The reported address joins the server's base URL with the
                        // server-relative destination path.
                        Report(name, list.Web.Server.BaseUrl + destination, SharePointSiteObject.File, MigrateAction.Create, ItemMigrationStatus.Success, "File migrated", file.UrlPrivate);
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        // The error is reported under the file's name and the loop moves on to the
                        // next file.
                        ReportError(name, SharePointSiteObject.File, ex);
                    }
                }
            }
            // Nothing above is awaited, so the method completes synchronously.
            await Task.CompletedTask;
        }

        /// <summary>
        /// The library folder the files go to (server-relative): folderUrl when it lies in the
        /// library, else the channel's folder (made when missing), else the library's root.
        /// </summary>
        private static string Folder(SPList list, string folderUrl, SKChannel channel)
        {
            if (!string.IsNullOrEmpty(folderUrl))
            {
                // The trailing slash is trimmed so that appending "/" plus a file name gives no
                // double slash.
                string path = SharePointServer.PathOf(folderUrl).TrimEnd('/');
                // A folderUrl that is not a folder of this list falls through to the channel's
                // folder.
                if (list.FolderExists(path))
                    return path;
            }
            // DisplayName is used only when FolderName is null; an empty FolderName falls through
            // to the library's root.
            string channelFolder = channel?.FolderName ?? channel?.DisplayName;
            if (string.IsNullOrEmpty(channelFolder))
                return list.RootFolderUrl;
            string channelPath = list.RootFolderUrl + "/" + channelFolder;
            // The folder is created directly under the root, and only when it is missing.
            if (!list.FolderExists(channelPath))
                list.AddFolder(list.RootFolderUrl, channelFolder);
            return channelPath;
        }
    }
}
