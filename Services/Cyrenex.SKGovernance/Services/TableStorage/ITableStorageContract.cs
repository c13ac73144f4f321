using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SKGovernance.Services.Models.AzureDataModels;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SKGovernance.Services.TableStorage
{
    /// <summary>
    /// The governance store in Azure table storage, used instead of the local SQLite store when
    /// SKConstant.IsLogAnalytics is set: the data-collection jobs and the users' job-popup preferences.
    /// </summary>
    public interface ITableStorageContract : IDisposable
    {
        /// <summary>The run the store works for (its logger).</summary>
        CyrenexBaseConfig CyrenexBaseConfig { get; set; }

        Task<List<DataCollection>> GetDataCollectionJobsAsync();

        /// <summary>Adds the job, or replaces the stored job with its RowKey.</summary>
        Task SaveDataCollection(DataCollection job);

        /// <summary>The user's preference for the connection, or null.</summary>
        UserPreferenceModel GetUserPreference(ConnectionType connectionType, string siteUrl, string loginName);
    }
}
