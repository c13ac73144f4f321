using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using Cyrenex.SPMigrator.Helper.Common;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>File operations on a destination library: existence, check-out and check-in, metadata.</summary>
    public partial interface ISKListFileHelper : IDisposable
    {
        /// <summary>Whether a file or folder exists at url in the site, with its item id and modified date.</summary>
        Task<ItemInfo> CheckIsImportedItemExists(string url, Connection connection, string siteUrl);

        /// <summary>Checks the file out; true when this call checked it out.</summary>
        Task<bool> CheckOutFile(Connection connection, string siteUrl, string fileUrl, SKListOrLibrary destList);

        /// <summary>
        /// Checks the file in with the comment and the author stamps. A major check-in adds a
        /// major version; otherwise overwrite replaces the current version, and a plain check-in
        /// adds a minor version. Returns whether it was checked in, and the error when not.
        /// </summary>
        Task<Tuple<bool, string>> CheckInFile(Connection connection, string siteUrl, string fileUrl, string comment, bool overwrite,
            List<SKListItemFieldInfo> authorInfo, bool isMajorVersion, SKListOrLibrary destList);

        /// <summary>Writes the field values on the file's item; returns the item id.</summary>
        Task<int> UpdateMetaData(SKListOrLibrary destList, string srcSiteUrl, string destSiteUrl, string fileUrl,
            List<SKListItemFieldInfo> fieldValues, string destFileAbsoluteUrl, string srcFileAbsoluteUrl);

        /// <summary>
        /// Fills the metadata of a source item: mapped column values (with the template's default
        /// values for empty ones), author stamps and moderation values.
        /// </summary>
        FileMetadata FetchListItemMetaData(FileMetadata fileMetadata, object crawler, List<SKFieldMappingInfo> columnMappings, SKListOrLibrary destList,
            object destLibraryItems, object destListExpando, bool createFieldInDestination, SKFileSystemTree file, string srcSiteUrl, string srcSiteName,
            Dictionary<string, string> defaultValues, FileVersionInfo fileVersion);

        /// <summary>The list row (z:row with ows_ attributes) of the file or folder at url, or null.</summary>
        XmlNode GetFileByUrl(Connection connection, string url, SKListOrLibrary destList, List<SKField> fields, bool isFolder);
    }
}
