using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Services.Migration
{
    /// <summary>Exports SharePoint lists' items into tables of a SQL Server database.</summary>
    public interface ISKListToSQLImport : IDisposable
    {
        Task StartImportFromListsToSQL(List<Resource> lists, string connectionString);
    }
}
