/*
 * Carries Slack-to-Teams migration values as one mutable object with no logic of its own.
 */
using System.Collections.Generic;
using Cyrenex.SPMigrator.Teams.Helper;
using Cyrenex.SPMigrator.SKModels.Teams;

namespace Cyrenex.SPMigrator.WPF.App.Teams.MigrateContent.SlackToTeams
{
    public class SlackToTeamsAdditionalInfo
    {
        public SlackMigrationInfo SlackMigrationInfo { get; set; }
        public string FolderUrl { get; set; }
        public string ImportCopyOptionsMessage { get; set; }
        public bool IsContentMigration { get; set; }
        public SKChannel SelectedChannel { get; set; }
        /// <summary>
        /// Starts null, not empty, since nothing initializes it, so check it before iterating.
        /// </summary>
        public List<string> ContentItemsInfo { get; set; } 
    }
}
