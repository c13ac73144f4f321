using System;
using System.IO;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Slack;
using Newtonsoft.Json;

namespace Cyrenex.SPMigrator.Services.Extensions
{
    /// <summary>
    /// The local cache of Slack workspaces' channel lists: one JSON file a workspace and admin user
    /// under SKConstant.SlackCacheFolder (private channels' lists in its "Private" folder).
    /// </summary>
    public static class SlackCacheStore
    {
        private static readonly object _lock = new object();

        private static string PathOf(string fileName, bool isPrivate)
        {
            return Path.Combine(isPrivate ? Path.Combine(SKConstant.SlackCacheFolder, "Private") : SKConstant.SlackCacheFolder, fileName);
        }

        /// <summary>The cache's file name: the workspace id and the admin user id ("T1_U2.json").</summary>
        private static string FileNameOf(SlackChannelCache cache) => cache.WorkspaceID + "_" + cache.SlackUserID + ".json";

        public static void SaveSlackChannelsInWorkspaceJsonFile(SlackChannelCache cache, bool isPrivate)
        {
            if (cache == null)
                return;
            string path = PathOf(FileNameOf(cache), isPrivate);
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(cache, Formatting.Indented));
            }
        }

        public static bool SlackWorkspaceCacheFileExist(string fileName, bool isPrivate)
        {
            lock (_lock)
                return File.Exists(PathOf(fileName, isPrivate));
        }

        /// <summary>The cached list, or null when there is none or it can't be read.</summary>
        public static SlackChannelCache LoadSlackChannelsFromWorkspaceJsonFile(string fileName, bool isPrivate)
        {
            string path = PathOf(fileName, isPrivate);
            lock (_lock)
            {
                if (!File.Exists(path))
                    return null;
                try
                {
                    return JsonConvert.DeserializeObject<SlackChannelCache>(File.ReadAllText(path));
                }
                catch (JsonException)
                {
                    return null;
                }
            }
        }

        /// <summary>When the cache was last written (local time), or null without one.</summary>
        public static DateTime? GetSlackCacheLastModified(string fileName, bool isPrivate)
        {
            string path = PathOf(fileName, isPrivate);
            lock (_lock)
                return File.Exists(path) ? File.GetLastWriteTime(path) : (DateTime?)null;
        }
    }
}
