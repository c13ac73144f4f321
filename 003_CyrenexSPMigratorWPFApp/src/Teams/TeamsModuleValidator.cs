using Cyrenex.SPMigrator.SKModels.Teams;
using Cyrenex.SPMigrator.WPF.App.Teams.Controls.TeamsConfigurationExplorer;
using System.Linq;

namespace Cyrenex.SPMigrator.WPF.App.Teams
{
    /// <summary>
    /// The rules the channel configuration steps share: whether a channel's destination name is
    /// one Teams accepts, the error a row shows, and the line that says what happens to it.
    /// </summary>
    public static class TeamsModuleValidator
    {
        /// <summary>
        /// Teams refuses names with its blocked characters, longer than 64 characters, starting
        /// with "_" or "." or ending with "." (leading spaces ignored).
        /// </summary>
        public static bool IsValidChannelName(string destName)
        {
            string name = destName?.TrimStart();
            if (string.IsNullOrEmpty(name))
                return false;
            return !TeamsConstant.ChannelBlockedCharacters.Any(s => name.Contains(s)) && name.Length <= 64 && !name.StartsWith("_") && !name.StartsWith(".") && !name.EndsWith(".");
        }

        /// <summary>
        /// Sets the row's IsValidName and its error: an invalid name first, then a name another row
        /// (or "General") already takes; no error for a row that is not migrated.
        /// </summary>
        public static void ValidateChannelNames(ChannelResource channelResource)
        {
            if (channelResource == null)
                return;
            channelResource.IsValidName = IsValidChannelName(channelResource.DestName);
            if (!channelResource.CanMigrate)
                channelResource.ErrorMessage = null;
            else if (!channelResource.IsValidName)
                channelResource.ErrorMessage = "The channel name is not valid: it may not hold the characters " + string.Join(" ", TeamsConstant.ChannelBlockedCharacters) + ", be longer than 64 characters, start with '_' or '.', or end with '.'.";
            else if (channelResource.IsDuplicateChannelName)
                channelResource.ErrorMessage = "Another channel of the team already has this name.";
            else
                channelResource.ErrorMessage = null;
        }

        /// <summary>The line a file system folder's row shows: what it becomes in the team, or that it is skipped.</summary>
        public static void UpdateActionMessage(ChannelResource channelResource)
        {
            if (channelResource == null)
                return;
            string source = channelResource.Resource?.DisplayName ?? string.Empty;
            if (!channelResource.CanMigrate)
            {
                channelResource.ActionDescription = "Skip the folder “" + source + "” from the migration";
                return;
            }
            switch (channelResource.FSObjectMigrateAs)
            {
                case SPObjectMigrateAs.CreateNewChannel:
                    channelResource.ActionDescription = "Migrate the folder “" + source + "” to the destination team as “" + channelResource.DestName + "” channel with privacy level as “" + channelResource.KindOfChannel + "”.";
                    break;
                case SPObjectMigrateAs.MergeToLibrary:
                    channelResource.ActionDescription = "Merge the files of the folder “" + source + "” into the team's library.";
                    break;
                default:
                    channelResource.ActionDescription = "Migrate the folder “" + source + "” as the folder “" + channelResource.DestName + "” into the team's channel.";
                    break;
            }
            if (channelResource.CanMergeNestedFolder)
                channelResource.ActionDescription += " Flatten its folder hierarchy.";
        }
    }
}
