using System;
using System.Collections.Generic;
using System.Xml;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.Migration;

namespace Cyrenex.SPMigrator.Services.Contracts.Helper
{
    /// <summary>What an export of a library to the file system reads: its rows, and which names Windows refuses.</summary>
    public interface ISKExportFileToFS : IDisposable
    {
        /// <summary>Whether Windows reserves the name (CON, PRN, AUX, NUL, COM1-9, LPT1-9; for a file also with any extension).</summary>
        bool CheckRestrictedFileFolderName(string name, bool isFile);

        /// <summary>The rows of every folder and file of the library that pass the template's filter.</summary>
        List<XmlNode> GetSchemaOfAllItemsinLibrary(SKListOrLibrary library, SKMigrationTemplate template);

        /// <summary>
        /// The rows of the chosen items, and of everything inside chosen folders, that pass the
        /// filter. folderUrl is the folder the items were chosen in, viewId the view they were
        /// shown in.
        /// </summary>
        List<XmlNode> GetSchemaOfSelectedItemsInList(List<string> itemIds, SKListOrLibrary list, string folderUrl, string viewId, IncreamentalCheck filter);
    }
}
