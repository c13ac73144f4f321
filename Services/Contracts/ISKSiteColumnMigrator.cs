using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Copies site columns from the run's source web to its destination web.</summary>
    public interface ISKSiteColumnMigrator : IDisposable
    {
        /// <summary>Creates (or, by the site-object exists rule, skips or updates) each column in the destination, one report row a column.</summary>
        Task StartMigrateSiteColumns(List<SKField> fields);
    }
}
