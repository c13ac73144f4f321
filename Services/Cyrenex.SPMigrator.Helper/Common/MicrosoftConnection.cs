using System.Collections.Generic;
using Cyrenex.SPMigrator.SKModels;
using Newtonsoft.Json;

namespace Cyrenex.SPMigrator.Helper.Common
{
    /// <summary>
    /// A Microsoft 365 sign-in: the account, its tenant and the token the Graph client sends.
    /// </summary>
    public class MicrosoftConnection
    {
        public string Id { get; set; }
        /// <summary>The signed-in account (user principal name).</summary>
        public string DisplayableId { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The signed-in user's object id.</summary>
        public string UniqueId { get; set; }
        public string TenantName { get; set; }
        public string TenantId { get; set; }
        public string Password { get; set; }
        public string EncryptedPassword { get; set; }
        public List<string> Scopes { get; set; } = new List<string>();
        /// <summary>The resource the token was issued for.</summary>
        public string Resource { get; set; }
        public string PrivateAccessToken { get; set; }
        public string PrivateRefreshToken { get; set; }

        public AuthenticationType AuthenticationType { get; set; }

        /// <summary>When the account was signed in; the account lists show the latest first.</summary>
        public System.DateTime ConnectedDate { get; set; }

        /// <summary>The cookies of the browser sign-in to the tenant's SharePoint.</summary>
        [JsonIgnore]
        public List<System.Net.Cookie> Cookies { get; set; }

        /// <summary>
        /// Takes the sign-in of other (a new sign-in of the same account, with new scopes): its
        /// tokens, scopes, resource and cookies; the account and its saved password stay.
        /// </summary>
        public void UpdateConnection(MicrosoftConnection other)
        {
            if (other == null)
                return;
            PrivateAccessToken = other.PrivateAccessToken;
            PrivateRefreshToken = other.PrivateRefreshToken;
            Scopes = other.Scopes ?? new List<string>();
            Resource = other.Resource;
            Cookies = other.Cookies ?? Cookies;
            TenantId = other.TenantId ?? TenantId;
            UniqueId = other.UniqueId ?? UniqueId;
            ConnectedDate = System.DateTime.Now;
        }

        /// <summary>
        /// A copy of this sign-in to keep for the program's run only (the temporary store): the
        /// account, tenant, tokens and cookies, without the encrypted password a saved one keeps.
        /// </summary>
        public MicrosoftConnection ToTemporaryMicrosoftConnection() => new MicrosoftConnection
        {
            Id = string.IsNullOrEmpty(Id) ? System.Guid.NewGuid().ToString() : Id,
            DisplayableId = DisplayableId,
            DisplayName = DisplayName,
            UniqueId = UniqueId,
            TenantName = TenantName,
            TenantId = TenantId,
            Password = Password,
            Scopes = Scopes,
            Resource = Resource,
            PrivateAccessToken = PrivateAccessToken,
            PrivateRefreshToken = PrivateRefreshToken,
            AuthenticationType = AuthenticationType,
            ConnectedDate = ConnectedDate == default(System.DateTime) ? System.DateTime.Now : ConnectedDate,
            Cookies = Cookies,
            IsNew = false
        };

        private bool? _isNew;

        /// <summary>The blank entry of an account list, which asks for a new sign-in when chosen: an entry with no account, unless set otherwise.</summary>
        [JsonIgnore]
        public bool IsNew
        {
            get => _isNew ?? string.IsNullOrEmpty(DisplayableId);
            set => _isNew = value;
        }
    }
}
