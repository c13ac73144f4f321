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
        OAuth2,
        // The sign-ins the Teams and SharePoint connection screens name: cookies of a cloud sign-in,
        // Windows or user name/password credentials, claims (on premises or online), app or realm
        // permission, a device code or a browser sign-in.
        CloudServiceAuthentication,
        WindowsAuthentication,
        Credentials,
        UserNamePassword,
        BasicAuth,
        OnPremisesClaim,
        OnlineClaim,
        AppPermission,
        RealmPermission,
        Device,
        BrowserAuth,
        // The sign-ins of a Microsoft (Teams) connection and the scheduled jobs: the program's
        // registered app with a browser sign-in to Microsoft 365 (ModernApp), the cookies of a browser
        // sign-in (BrowserBased), or an access token from the OAuth sign-in (AccessToken).
        ModernApp,
        BrowserBased,
        AccessToken,
        // The import screens' sign-ins: an add-in (app only) token, the modern sign-in of a site, a web sign-in prompt
        AddInOnly,
        ModernSiteAuthentication,
        WebLoginPrompt,
        /// <summary>The browser sign-in's own calls to a site: the cookies it captured, sent as they are.</summary>
        CookieAsIs,
        /// <summary>The migration screen's name for a SharePoint app-only (app permission) connection.</summary>
        SharePointAppOnly = AppPermission,
        /// <summary>The option dialogs' name for a connection signed in through the browser (its cookies).</summary>
        Browser = BrowserBased,
        /// <summary>A governance job that runs on its own with the credentials stored for it (they are checked before each run).</summary>
        Autonomous = 1000,
        /// <summary>Governance's names: a user name and password kept by the program (the credentials form), an app-only connection.</summary>
        CredentialsManager = Credentials,
        AppOnly = AppPermission,
        /// <summary>A Microsoft 365 account signed in for Exchange Online (no SharePoint cookies or consent).</summary>
        ExchangeOnline = 1001,
        /// <summary>A Microsoft 365 account signed in with a Graph token only (the connections list does not edit it).</summary>
        GraphToken = 1002
    }
}
