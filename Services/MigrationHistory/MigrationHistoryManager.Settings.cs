/*
 * Settings are read and written whole through the store's Read and Change, with one AppSettings
 * entry per key.
 */
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using System.Linq;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.MigrationHistory
{
    /// <summary>
    /// The program's settings in the same local store: AppSettings.json, one row a key.
    /// </summary>
    public partial class MigrationHistoryManager
    {
        private const string AppSettingsFileName = "AppSettings.json";

        public async Task<AppSettings> GetAppSettingsAsync(SettingKeys key)
        {
            var settings = await Read<AppSettings>(AppSettingsFileName);
            // Returns the first entry with this key, or null when none is stored.
            return settings.FirstOrDefault(s => s.Key == key);
        }

        public Task UpdateAppSettingsAsync(SettingKeys key, string value)
        {
            // The key's entry is swapped for a new one holding only Key and Value, and a missing
            // key is appended, so each key keeps a single entry.
            return Change<AppSettings>(AppSettingsFileName, settings =>
                Replace(settings, s => s.Key == key, new AppSettings { Key = key, Value = value }));
        }
    }
}
