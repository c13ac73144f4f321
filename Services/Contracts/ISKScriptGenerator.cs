using System;
using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;

namespace Cyrenex.SPMigrator.Services.Contracts
{
    /// <summary>
    /// Writes the PowerShell script that runs a migration the options dialogs prepared, outside the
    /// program (PowerShell mode): what is copied, where to, with which options, and how the script
    /// signs in (includePassword: the signed-in user's credentials, encrypted for the current
    /// Windows user; else the script asks for them).
    /// </summary>
    public interface ISKScriptGenerator : IDisposable
    {
        /// <summary>A SharePoint list's items (all, or the ids picked) copied into the destination list's folder.</summary>
        string GenerateContentMigrationScript(List<string> sourceItemIds, ContentMigrationTemplateMessage options, string sourceListId, string destinationListId, string destinationFolderUrl, string viewName, bool includePassword);

        /// <summary>SharePoint sites, lists or items (the ids picked in sourceFolderUrl's list) exported to the file system folder the options name.</summary>
        string GenerateExportScript(List<Resource> resources, List<string> sourceItemIds, string sourceFolderUrl, SKModels.Migration.ExportOptions options, bool includePassword);

        /// <summary>A spreadsheet's rows imported as items of the list.</summary>
        string GenerateExcelImportScript(string filePath, Resource destinationList, ImportExcelOptionsMessage options, bool includePassword);

        /// <summary>The cloud or file system items picked, imported into the destination list's folder.</summary>
        string GenerateGoogleDriveImportScript(IEnumerable<object> items, Resource destinationList, string destinationFolderUrl, ImportCopyOptionsMessage copyOptions, ContentMigrationTemplateMessage options, bool includePassword);

        string GenerateDropBoxImportScript(IEnumerable<object> items, Resource destinationList, string destinationFolderUrl, ImportCopyOptionsMessage copyOptions, ContentMigrationTemplateMessage options, bool includePassword);

        string GenerateBoxImportScript(IEnumerable<object> items, Resource destinationList, string destinationFolderUrl, ImportCopyOptionsMessage copyOptions, ContentMigrationTemplateMessage options, bool includePassword);

        string GenerateOneDriveImportScript(IEnumerable<object> items, Resource destinationList, string destinationFolderUrl, ImportCopyOptionsMessage copyOptions, ContentMigrationTemplateMessage options, bool includePassword);

        string GenerateFileSystemImportScript(IEnumerable<object> items, Resource destinationList, string destinationFolderUrl, ImportCopyOptionsMessage copyOptions, ContentMigrationTemplateMessage options, bool includePassword);
    }
}
