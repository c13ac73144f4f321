using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.ExcelUtility;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>Copies managed metadata (term groups, term sets, terms) between term stores, and exports/imports it as a sheet.</summary>
    public interface ISKTaxonomyMigrator : IDisposable
    {
        /// <summary>Copies each term group, with its term sets and terms, into the destination store; one report row a group.</summary>
        Task StartTermGroupsMigration(List<SKTermGroup> termGroups, SKTermStore sourceTermStore, SKTermStore destinationTermStore);

        /// <summary>Copies the term sets each group holds (with their terms) into the destination group; one report row a set.</summary>
        Task StartTermSetsMigration(List<SKTermGroup> termSetGroups, SKTermGroup destinationTermGroup, SKTermStore sourceTermStore, SKTermStore destinationTermStore);

        /// <summary>Copies the terms (with their child terms) into the destination term set; one report row a term.</summary>
        Task StartTermMigration(List<SKTerm> terms, SKTermSet destinationTermSet, SKTermStore sourceTermStore, SKTermStore destinationTermStore);

        /// <summary>Writes the term sets of the groups (every group of the source store when null) to a sheet, a row a term.</summary>
        Task ExportTerms(List<SKTermGroup> termGroups, string filePath);

        /// <summary>Reads a sheet as ExportTerms writes it and adds its groups, sets and terms to the destination store.</summary>
        Task ImportTermsFromExcel(TaxonomyImportOptions options, IExcelManager excelManager);
    }
}
