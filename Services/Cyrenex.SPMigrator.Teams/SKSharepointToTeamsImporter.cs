/*
 * Finds or creates, through Graph, the public channel a SharePoint library becomes, and copies the
 * library's folders and files into the channel's folder of the team site. StartChannelMigration
 * points the channel's Url at its files folder, and MigrateChannelContent takes such an address as
 * destinationUrl. The copy resolves both libraries, reads and sorts the source items once, then
 * writes each one, folders before files. A failing item gets an error row and the loop goes on; a
 * missing library or a cancellation ends the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.SKModels;
using SharePointHost;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;

namespace Cyrenex.SPMigrator.Teams
{
    /// <summary>
    /// The Teams side of a SharePoint to Teams job: a library that becomes a channel gets it here
    /// (found by name or created); its files then go into the channel's folder of the team site.
    /// </summary>
    public class SKSharepointToTeamsImporter : TeamsMigratorBase, ISKSharepointToTeamsImporter
    {
        public SKSharepointToTeamsImporter(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        public async Task<SKChannel> CreateChannel(MicrosoftConnection connection, string name, string description, string teamId)
        {
            // The await sits inside the using, so the client is disposed only after EnsureChannel
            // finishes.
            using (var client = NewClient(connection))
                return (await EnsureChannel(client, teamId, name, description, KindOfChannel.Public)).Channel;
        }

        /// <summary>
        /// The channel the library becomes, named after its CustomName; Url is the channel's files
        /// folder in the team site. Null (and a report row) when Graph refuses.
        /// </summary>
        public async Task<SKChannelMigrationInfo> StartChannelMigration(MicrosoftConnection connection, string teamId, SPToTeamsCopyOptionsMessage copyOptions)
        {
            string name = copyOptions.TeamMigrationItem.CustomName;
            try
            {
                using (var client = NewClient(connection))
                {
                    var info = await EnsureChannel(client, teamId, name, name, KindOfChannel.Public);
                    // The CustomName is both the channel's name and its description. When the
                    // filesFolder answer has no webUrl, the cast yields null and the Url from
                    // EnsureChannel is kept.
                    info.Channel.Url = (string)(await client.GetAsync($"teams/{teamId}/channels/{info.Channel.Id}/filesFolder"))["webUrl"] ?? info.Channel.Url;
                    return info;
                }
            }
            catch (GraphClient.GraphRequestException ex)
            {
                // Only Graph request failures become a null result; any other exception reaches
                // the caller.
                ReportError(name, SKModels.SharePointSiteObject.CHANNEL, ex);
                return null;
            }
        }

        public async Task MigrateChannelContent(SPToTeamsCopyOptionsMessage copyOptions, SKListOrLibrary library, string destinationUrl)
        {
            var config = OMigrationConfigPackage;
            var item = copyOptions.TeamMigrationItem;
            var srcWeb = SharePointRequest.Web(config.SourceConnection, item.SKListBase.SiteUrl);
            // The library is looked up by id, then by URL; when neither finds it, the exception
            // leaves the method before anything is copied.
            var source = srcWeb.GetListById(item.SKListBase.Id) ?? srcWeb.GetListByUrl(item.SKListBase.Url)
                         ?? throw new InvalidOperationException($"The library '{item.SKListBase.Title}' does not exist at {srcWeb.Url}.");
            var destWeb = SharePointRequest.Web(config.DestinationConnection, library.SiteUrl);
            var target = destWeb.GetListById(library.Id) ?? destWeb.GetListByUrl(library.Url)
                         ?? throw new InvalidOperationException($"The library '{library.Title}' does not exist at {destWeb.Url}.");
            // An empty destinationUrl means the library's root. Otherwise its path, without a
            // trailing slash, must lie inside the library, or EnsureFolder throws.
            string root = EnsureFolder(target, string.IsNullOrEmpty(destinationUrl) ? target.RootFolderUrl : SharePointServer.PathOf(destinationUrl).TrimEnd('/'));

            List<SPListItem> items;
            // Items are filtered and sorted under the source server's SyncRoot, then walked
            // outside the lock. Items without a server-relative URL, files without a File and,
            // with IsMerge, all folders are dropped. Folders come before files, with shallower
            // paths first.
            lock (srcWeb.Server.SyncRoot)
                items = source.Items.Where(i => i.ServerRelativeUrl != null && (i.IsFolder ? !item.IsMerge : i.File != null))
                              .OrderBy(i => i.IsFolder ? 0 : 1).ThenBy(i => i.ServerRelativeUrl.Count(c => c == '/')).ToList();
            foreach (var sourceItem in items)
            {
                config.CancellationToken.ThrowIfCancellationRequested();
                // With source root /sites/A/Docs and item /sites/A/Docs/Q1/a.txt, the path is root
                // + /Q1/a.txt, or root + /a.txt with IsMerge.
                string destPath = item.IsMerge ? root + "/" + sourceItem.Name : root + sourceItem.ServerRelativeUrl.Substring(source.RootFolderUrl.Length);
                var kind = sourceItem.IsFolder ? SharePointSiteObject.Folder : SharePointSiteObject.File;
                try
                {
                    if (sourceItem.IsFolder)
                        EnsureFolder(target, destPath);
                    else
                        target.SaveFile(destPath, sourceItem.File.Content, "Migrated from " + sourceItem.ServerRelativeUrl);
                    Report(sourceItem.Name, destWeb.Server.BaseUrl + destPath, kind, MigrateAction.Create, ItemMigrationStatus.Success,
                        sourceItem.IsFolder ? "Folder created" : "File copied", srcWeb.Server.BaseUrl + sourceItem.ServerRelativeUrl);
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    ReportError(sourceItem.Name, kind, ex);
                }
            }
            // Everything above runs synchronously, so the task the caller gets is already
            // complete.
            await Task.CompletedTask;
        }

        /// <summary>The folder at path (server-relative, inside the list), made with any missing parents.</summary>
        private static string EnsureFolder(SPList list, string path)
        {
            if (!path.StartsWith(list.RootFolderUrl, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"'{path}' is not inside the library {list.RootFolderUrl}.");
            // Walks from the root one name at a time: for root /Docs and path /Docs/General/Q1, it
            // makes General and then Q1 where missing, and returns /Docs/General/Q1.
            string current = list.RootFolderUrl;
            foreach (var name in path.Substring(list.RootFolderUrl.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = current + "/" + name;
                if (!list.FolderExists(next))
                    list.AddFolder(current, name);
                current = next;
            }
            return current;
        }
    }
}
