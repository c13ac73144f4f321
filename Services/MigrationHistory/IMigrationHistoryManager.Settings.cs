using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using System.Threading.Tasks;

namespace Cyrenex.SPMigrator.Services.MigrationHistory
{
    /// <summary>
    /// The program's settings in the same store, one JSON value a key.
    /// </summary>
    public partial interface IMigrationHistoryManager
    {
        /// <summary>The setting stored under this key, or null when none is.</summary>
        Task<AppSettings> GetAppSettingsAsync(SettingKeys key);

        /// <summary>Stores this value under the key, replacing what was there.</summary>
        Task UpdateAppSettingsAsync(SettingKeys key, string value);
    }
}
