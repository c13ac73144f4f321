using System.Collections.Generic;
using System.Data;
using System.Xml;
using Cyrenex.SPMigrator.SKModels;
using Cyrenex.SPMigrator.SKModels.SharePoint;

namespace Cyrenex.SPMigrator.Services.Common
{
    /// <summary>Reading list rows (Lists web service z:row elements) for an export.</summary>
    public partial interface ISKMigrationHelper
    {
        /// <summary>Whether the row is a folder (ows_FSObjType 1).</summary>
        bool IsFolder(XmlNode item);

        /// <summary>The row's file or folder name; with replaceSpecialChars, characters a file system name can't hold become replaceWith.</summary>
        string GetFileNameForSPFolderOrFile(XmlNode item, bool replaceSpecialChars, string replaceWith);

        /// <summary>What kind of object the row is in this list: a folder, a library file or a list item.</summary>
        SharePointSiteObject GetSpSiteObject(XmlNode item, SKListOrLibrary list);

        /// <summary>Fills the row's field values into dataRow, one column per field the table holds, as text in the list's locale.</summary>
        void FillDataRowForExport(List<SKField> fields, XmlNode item, DataRow dataRow, DataTable table, int lcid);
    }
}
