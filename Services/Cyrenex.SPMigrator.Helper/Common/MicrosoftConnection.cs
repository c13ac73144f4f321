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
