/*
 * Declares one post-copy check for each level of managed metadata: term groups, term sets, and
 * terms.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.PostMigration
{
    /// <summary>Checks, after a managed metadata copy, that the destination holds what the source does.</summary>
    public interface ISKTaxonomyPostMigrator : IDisposable
    {
        /// <summary>
        /// Takes the same arguments as ISKTaxonomyMigrator.StartTermGroupsMigration.
        /// </summary>
        Task StartTermGroupPostMigrationCheck(List<SKTermGroup> termGroups, SKTermStore sourceTermStore, SKTermStore destinationTermStore);

        /// <summary>
        /// Takes the same arguments as StartTermSetsMigration: the term sets of termSetGroups,
        /// placed under destinationTermGroup.
        /// </summary>
        Task StartTermSetPostMigrationCheck(List<SKTermGroup> termSetGroups, SKTermGroup destinationTermGroup, SKTermStore sourceTermStore, SKTermStore destinationTermStore);

        /// <summary>
        /// Unlike StartTermMigration, this also takes sourceTermSet, the set the terms were read
        /// from.
        /// </summary>
        Task StartTermPostMigrationCheck(List<SKTerm> terms, SKTermSet sourceTermSet, SKTermSet destinationTermSet, SKTermStore sourceTermStore, SKTermStore destinationTermStore);
    }
}
