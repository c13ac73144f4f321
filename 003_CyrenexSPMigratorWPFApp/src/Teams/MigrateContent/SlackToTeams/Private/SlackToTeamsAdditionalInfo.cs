/*
 * Plain data holder for the details of a Slack-to-Teams migration: the migration info, a folder
 * URL, an import copy options message, the selected channel, a content-migration flag and a list
 * of content item strings.
 */
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.Teams.Helper;
using System.Collections.Generic;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams.Private
{
	public class SlackToTeamsAdditionalInfo
	{
		public SlackMigrationInfo SlackMigrationInfo { get; set; }
		public string FolderUrl { get; set; }
		public string ImportCopyOptionsMessage { get; set; }
		public bool IsContentMigration { get; set; }
		public SKChannel SelectedChannel { get; set; }
		public List<string> ContentItemsInfo { get; set; }
	}
}
