using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.PreMigration
{
    /// <summary>Checks, before a managed metadata copy, what would happen to each term group, term set or term; nothing is written.</summary>
    public interface ISKTaxonomyPreMigrator : IDisposable
    {
        Task StartTermGroupPreMigrationCheck(List<SKTermGroup> termGroups, SKTermStore sourceTermStore, SKTermStore destinationTermStore);

        Task StartTermSetPreMigrationCheck(List<SKTermGroup> termSetGroups, SKTermGroup destinationTermGroup, SKTermStore sourceTermStore, SKTermStore destinationTermStore);

        Task StartTermPreMigrationCheck(ConcurrentBag<SKTerm> terms, SKTermSet sourceTermSet, SKTermSet destinationTermSet, SKTermStore sourceTermStore, SKTermStore destinationTermStore);
    }
}
