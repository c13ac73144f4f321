using System.Collections.Generic;
using System.Threading.Tasks;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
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
        /// <summary>A chat member's own sign-in (stored for the chat migration), not the wizard's account.</summary>
        public bool IsDMUser { get; set; }

        public AuthenticationType AuthenticationType { get; set; }

        /// <summary>Whether the entry's menu (edit, delete) is open in a connection list.</summary>
        [JsonIgnore]
        public bool IsMenuButtonChecked { get; set; }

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
            Expire = other.Expire;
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
            AuthenticationModule = AuthenticationModule,
            MigrationModule = MigrationModule,
            Expire = Expire,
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
    
        /// <summary>The app registration the tokens were issued to (the one that refreshes them).</summary>
        public AuthenticationModule AuthenticationModule { get; set; }

        /// <summary>The module the sign-in was made for.</summary>
        public MigrationModule MigrationModule { get; set; }

        /// <summary>When the access token expires (local time).</summary>
        public System.DateTime Expire { get; set; }

        /// <summary>The sign-in of an app registration, for the module.</summary>
        public static OAuth2 OAuth(AuthenticationModule authenticationModule, MigrationModule migrationModule)
        {
            switch (authenticationModule)
            {
                case AuthenticationModule.SharePointMigrator:
                    return new SharePointAuth(migrationModule);
                case AuthenticationModule.TeamsMigrator:
                    return new TeamsAuth(migrationModule);
                case AuthenticationModule.EducationTeams:
                    return new EducationAuth();
                default:
                    return new OAuth2V2(authenticationModule, migrationModule);
            }
        }

        /// <summary>
        /// Expired when the access token is past (or within five minutes of) its expiry and its
        /// refresh token no longer gets a new one; a token refreshed here updates this sign-in.
        /// </summary>
        public async Task<bool> IsExpired(MigrationModule migrationModule)
        {
            if (!string.IsNullOrEmpty(PrivateAccessToken) && Expire > System.DateTime.Now.AddMinutes(5))
                return false;
            if (string.IsNullOrEmpty(PrivateRefreshToken))
                return true;
            try
            {
                await UpdateConnectionViaRefreshToken(PrivateRefreshToken, migrationModule);
                return false;
            }
            catch (OAuth2Exception)
            {
                return true;
            }
        }

        /// <summary>Redeems an authorization code (of this sign-in's app) for new tokens of its resource and takes them.</summary>
        public async Task UpdateConnection(string code, MigrationModule migrationModule)
        {
            var other = await OAuth(AuthenticationModule, migrationModule).GetAuthContextAsync(new AuthorizeParameters { Code = code, Resource = Resource ?? OAuth2.GraphResource, TenantId = TenantId }, migrationModule);
            UpdateConnection(other);
            MigrationModule = migrationModule;
        }

        /// <summary>Takes new tokens for this sign-in's resource got with refreshToken.</summary>
        public async Task UpdateConnectionViaRefreshToken(string refreshToken, MigrationModule migrationModule)
        {
            var other = await OAuth(AuthenticationModule, migrationModule).GetAuthContextAsync(new AuthorizeParameters { RefreshToken = refreshToken, Resource = Resource ?? OAuth2.GraphResource, TenantId = TenantId }, migrationModule);
            UpdateConnection(other);
        }

        /// <summary>
        /// A new sign-in of this account for resource through the app authenticationModule names:
        /// with this sign-in's refresh token, else (or when it is refused) with the user name and password.
        /// </summary>
        public MicrosoftConnection NewConnectionForResource(string userName, string password, string resource, AuthenticationModule authenticationModule, MigrationModule migrationModule)
        {
            var connection = OAuth(authenticationModule, migrationModule).GetAuthContext(new AuthorizeParameters
            {
                UserName = userName ?? DisplayableId,
                Password = password ?? Password,
                RefreshToken = PrivateRefreshToken,
                Resource = resource ?? OAuth2.GraphResource,
                TenantId = TenantId
            }, migrationModule);
            connection.DisplayableId = DisplayableId ?? connection.DisplayableId;
            return connection;
        }
    }
}
