using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.MessageType;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>Checks and writes done when files and folders of a file-like source go into a library.</summary>
    public interface ISKFileSystemToSPHelper : IDisposable
    {
        /// <summary>True when name can be a SharePoint file (or folder) name as it is.</summary>
        bool IsValidName(string name, bool isFolder);

        /// <summary>The name with the characters SharePoint refuses in names replaced.</summary>
        string EncodePath(string name);

        /// <summary>
        /// The folder part and the file name to use for a file: its own name when valid, else the
        /// flattened source path.
        /// </summary>
        Tuple<string, string> ValidateName(string name, string sourceFileName, string flatPath, string destinationLibraryUrl);

        Task<CanMigrateFileResult> CanMigrateFileToSP(SKFileSystemTree file, string destFileUrlFromLibrary, string absoluteDestFileUrl,
            SKListOrLibrary destList, ContentMigrationTemplateMessage migrationTemplate);

        /// <summary>True when the folder holding destUrl exists in the destination (the list root always does).</summary>
        Task<bool> IsParentFolderExists(SKFileSystemTree item, IEnumerable<SKFileSystemTree> sourceFolders, string destUrl, string siteUrl);

        /// <summary>
        /// True when every required column of the list has a value in the metadata; otherwise the
        /// report row says which are missing and false is returned.
        /// </summary>
        bool IsRequiredFieldsHasValue(SKFileSystemTree file, SKListOrLibrary destList, ContentMigrationTemplateMessage migrationTemplate,
            List<SKContentType> destListContentTypes, FileMetadata metadata, TransferredItem reportItem);

        /// <summary>Writes the metadata on the migrated file; returns its item id and an error message (empty when none).</summary>
        Task<Tuple<int, string>> UpdateMetaDataOfFile(SKListOrLibrary destList, string sourceFileUrl, string destFileUrl, FileMetadata metadata);
    }
}
