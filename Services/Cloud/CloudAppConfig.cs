using System;
using System.Configuration;

namespace Cyrenex.SPMigrator.Services.Cloud
{
    /// <summary>
    /// The OAuth application and the addresses one cloud storage service is reached at. Each value is
    /// read from the app settings "{Prefix}ClientId", "{Prefix}ClientSecret", "{Prefix}RedirectUri",
    /// "{Prefix}ApiBaseUrl", "{Prefix}AuthBaseUrl" and "{Prefix}Scopes"; without a setting the service's stand-in on
    /// this machine is used.
    /// </summary>
    public class CloudAppConfig
    {
        private readonly string _prefix;
        private readonly string _defaultBaseUrl;
        private readonly string _defaultRedirectUri;
        private readonly string _defaultAuthBaseUrl;
        private readonly string _defaultScopes;
        private string _scopes;
        private string _clientId;
        private string _clientSecret;
        private Uri _redirectUri;
        private string _apiBaseUrl;
        private string _authBaseUrl;

        public CloudAppConfig(string prefix, string defaultBaseUrl, string defaultRedirectUri, string defaultAuthBaseUrl = null, string defaultScopes = null)
        {
            _prefix = prefix;
            _defaultBaseUrl = defaultBaseUrl;
            _defaultRedirectUri = defaultRedirectUri;
            _defaultAuthBaseUrl = defaultAuthBaseUrl;
            _defaultScopes = defaultScopes;
        }

        /// <summary>The permissions the sign-in asks for, as query text ("{Prefix}Scopes").</summary>
        public string Scopes
        {
            get => _scopes ?? (_scopes = Setting("Scopes") ?? _defaultScopes ?? string.Empty);
            set => _scopes = value;
        }

        public string ClientId
        {
            get => _clientId ?? (_clientId = Setting("ClientId") ?? "cyrenex-migrator");
            set => _clientId = value;
        }

        public string ClientSecret
        {
            get => _clientSecret ?? (_clientSecret = Setting("ClientSecret") ?? string.Empty);
            set => _clientSecret = value;
        }

        /// <summary>Where the sign-in page sends the user back with the authorization code.</summary>
        public Uri RedirectUri
        {
            get => _redirectUri ?? (_redirectUri = new Uri(Setting("RedirectUri") ?? _defaultRedirectUri));
            set => _redirectUri = value;
        }

        /// <summary>The REST API's base address, without a trailing '/'.</summary>
        public string ApiBaseUrl
        {
            get => _apiBaseUrl ?? (_apiBaseUrl = (Setting("ApiBaseUrl") ?? _defaultBaseUrl).TrimEnd('/'));
            set => _apiBaseUrl = value?.TrimEnd('/');
        }

        /// <summary>The sign-in (authorize and token) base address, without a trailing '/'.</summary>
        public string AuthBaseUrl
        {
            get => _authBaseUrl ?? (_authBaseUrl = (Setting("AuthBaseUrl") ?? _defaultAuthBaseUrl ?? ApiBaseUrl).TrimEnd('/'));
            set => _authBaseUrl = value?.TrimEnd('/');
        }

        private string Setting(string name)
        {
            var value = ConfigurationManager.AppSettings[_prefix + name];
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }
    }
}
