namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// How a connection signs in: Office365 with the cookies of a browser sign-in to Microsoft 365,
    /// OAuth with a token from Microsoft's OAuth sign-in (OAuth2: its v2 endpoint).
    /// </summary>
    public enum AuthenticationType
    {
        Office365,
        OAuth,
        OAuth2
    }
}
