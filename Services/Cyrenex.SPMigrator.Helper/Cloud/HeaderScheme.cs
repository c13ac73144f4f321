namespace Cyrenex.SPMigrator.Helper.Cloud
{
    /// <summary>The authorization scheme a cloud REST call sends its token with.</summary>
    public enum HeaderScheme
    {
        Bearer
    }
}
