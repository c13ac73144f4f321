using System.Configuration;

namespace Cyrenex.SPMigrator.Helper.Common.Authentication
{
    /// <summary>
    /// Where Microsoft sign-ins are sent: the app setting "IdentityAuthority" (the identity
    /// platform's address, without tenant), else the identity stand-in on this machine; and the client
    /// id of each app registration: the app setting "IdentityClientId.{module}", else the module's name.
    /// </summary>
    public static class IdentitySettings
    {
        private static string _authority;

        public static string Authority
        {
            get => _authority ?? (_authority = (ConfigurationManager.AppSettings["IdentityAuthority"] ?? "http://127.0.0.1:7820").TrimEnd('/'));
            set => _authority = value?.TrimEnd('/');
        }

        /// <summary>Where the sign-in page sends the code of a native (desktop) client.</summary>
        public static string NativeClientRedirectUri => Authority + "/common/oauth2/nativeclient";

        public static string ClientId(AuthenticationModule module)
        {
            // One app registration serves the program's own, browser and app-only sign-ins.
            if (module == AuthenticationModule.SKMigratorApp || module == AuthenticationModule.ClientCredentials)
                module = AuthenticationModule.SharePointMigrator;
            if (module == AuthenticationModule.AAD)
                module = AuthenticationModule.AD;
            return ConfigurationManager.AppSettings["IdentityClientId." + module] ?? module.ToString();
        }

        /// <summary>The secret an app sends for app-only tokens: the app setting "IdentityClientSecret.{module}", when set.</summary>
        public static string ClientSecret(AuthenticationModule module) => ConfigurationManager.AppSettings["IdentityClientSecret." + module];
    }
}
