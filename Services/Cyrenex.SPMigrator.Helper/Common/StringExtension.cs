using Cyrenex.SPMigrator.SKModels;

namespace Cyrenex.SPMigrator.Helper.Common
{
    /// <summary>Name clean-up the import screens apply to source item names.</summary>
    public static class StringExtension
    {
        /// <summary>Replaces the characters the given SharePoint refuses in names with <paramref name="replaceWith"/>.</summary>
        public static string ReplaceCharacters(this string value, string replaceWith, SharePointVersion spVersion)
        {
            return value.ReplaceSpecialCharacters(replaceWith, spVersion);
        }
    }
}
