namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// How a URL is turned into a path (see the helpers' GetAbsoultePathFromUrl).
    /// </summary>
    public enum DecodeType
    {
        SpRelativeUrl,
        /// <summary>The server-relative path, as SpRelativeUrl.</summary>
        Relative = SpRelativeUrl,
        DecodeDestination,
        FileName,
        /// <summary>The server-relative path, unescaped (as SpRelativeUrl).</summary>
        UTF16,
        /// <summary>A URL decoded to its server-relative path (as SpRelativeUrl).</summary>
        DecodeUrl = SpRelativeUrl
    }
}
