using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyrenex.SharePoint.Client;
using Cyrenex.SPMigrator.GraphClient;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.Services.Cloud;
using Cyrenex.SPMigrator.Services.Factory;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Contracts;

namespace Cyrenex.SPMigrator.Teams
{
    /// <summary>
    /// The file system to Teams job: the destination team and channels are found by name or
    /// created through Graph, then each channel's local folder is uploaded into the channel's files
    /// folder of the team site (its address from GetChannelById with isDefaultWeb), through the
    /// same upload the other file imports use.
    /// </summary>
    public class SKFileSystemToTeamsImporter : TeamsMigratorBase, ISKFileSystemToTeamsImporter
    {
        public SKFileSystemToTeamsImporter(IMigrationBaseFactory migrationBaseFactory) : base(migrationBaseFactory)
        {
        }

        /// <summary>A failing team or channel is reported and the next one goes on; a cancelled run stops.</summary>
        public async Task StartFileSystemToTeamsMigration(List<TeamConfiguredResource> teams, MicrosoftConnection connection)
        {
            using (var client = NewClient(connection))
            using (var dataProvider = new TeamsDataProvider(MigrationBaseFactory))
            {
                foreach (var team in teams.Where(t => t.CanMigrate))
                {
                    string teamName = string.IsNullOrEmpty(team.DestinationName) ? team.TeamName : team.DestinationName;
                    try
                    {
                        var (teamId, _) = await EnsureTeam(client, teamName, team.Description, team.KindOfTeam, team.TeamGroupAliasName);
                        string siteUrl = await dataProvider.GetSiteUrl(connection, teamId);
                        foreach (var channel in (team.Channels ?? new List<ChannelConfiguredResource>()).Where(c => c.CanMigrate))
                        {
                            string channelName = string.IsNullOrEmpty(channel.DestinationName) ? channel.ChannelName : channel.DestinationName;
                            try
                            {
                                var info = await EnsureChannel(client, teamId, channelName, channel.Description, channel.KindOfChannel);
                                var destChannel = await dataProvider.GetChannelById(connection, teamId, info.Channel.Id, isDefaultWeb: true);
                                UploadFolder(new DirectoryInfo(channel.id), siteUrl, destChannel.Url, channel.CanMergeNestedFolder, connection);
                            }
                            catch (OperationCanceledException) { throw; }
                            catch (Exception ex)
                            {
                                ReportError(channelName, SharePointSiteObject.CHANNEL, ex);
                            }
                        }
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        ReportError(teamName, SharePointSiteObject.Team, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Uploads the files of source into destFolderUrl (made when missing), then its sub-folders:
        /// as folders of the same name, or, with mergeNestedFolders, their files straight into
        /// destFolderUrl. Each file and folder gets a report row.
        /// </summary>
        private void UploadFolder(DirectoryInfo source, string siteUrl, string destFolderUrl, bool mergeNestedFolders, MicrosoftConnection connection)
        {
            if (!source.Exists)
                throw new DirectoryNotFoundException($"The folder '{source.FullName}' does not exist.");
            var siteConnection = SiteConnection(connection, siteUrl);
            EnsureFolder(siteConnection, siteUrl, destFolderUrl);

            using (var upload = new SKCloudCalls(siteConnection, OMigrationConfigPackage))
            {
                foreach (var file in source.GetFiles())
                {
                    OMigrationConfigPackage?.CancellationToken.ThrowIfCancellationRequested();
                    string destFileUrl = destFolderUrl.TrimEnd('/') + "/" + file.Name;
                    string error = upload.UploadFile(siteUrl, destFileUrl, file.OpenRead(), null, null);
                    Report(file.Name, destFileUrl, SharePointSiteObject.File, MigrateAction.Create,
                        string.IsNullOrEmpty(error) ? ItemMigrationStatus.Success : ItemMigrationStatus.Error, error, file.FullName);
                }
            }
            foreach (var folder in source.GetDirectories())
            {
                string destSubFolder = mergeNestedFolders ? destFolderUrl : destFolderUrl.TrimEnd('/') + "/" + folder.Name;
                UploadFolder(folder, siteUrl, destSubFolder, mergeNestedFolders, connection);
                if (!mergeNestedFolders)
                    Report(folder.Name, destSubFolder, SharePointSiteObject.Folder, MigrateAction.Create, ItemMigrationStatus.Success, null, folder.FullName);
            }
        }
    }
}
