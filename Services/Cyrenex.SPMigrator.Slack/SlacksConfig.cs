using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace Cyrenex.SPMigrator.Slack
{
    /// <summary>
    /// The Slack app's sign-in (OAuth 2.0 with PKCE) and the values of the sign-in under way: the
    /// app's id and secret and the browser's sign-in page come from the app settings
    /// (SlackClientId, SlackClientSecret, SlackAuthorizeUrl, SlackRedirectUri); the page defaults
    /// to the Slack stand-in on this machine (beside SlackSettings.BaseUrl), the redirect to a local
    /// listener on this machine.
    /// </summary>
    public static class SlacksConfig
    {
        /// <summary>The user scopes asked for: the workspace, its members, channels, chats and files.</summary>
        public const string UserScope = "team:read,users:read,users:read.email,usergroups:read,channels:read,channels:history,groups:read,groups:history,im:read,im:history,mpim:read,mpim:history,files:read";

        public static string ClientId => ConfigurationManager.AppSettings["SlackClientId"] ?? string.Empty;
        public static string ClientSecret => ConfigurationManager.AppSettings["SlackClientSecret"] ?? string.Empty;

        /// <summary>The browser's sign-in page.</summary>
        public static string AuthorizeUrl => ConfigurationManager.AppSettings["SlackAuthorizeUrl"]
            ?? new Uri(SlackSettings.BaseUrl).GetLeftPart(UriPartial.Authority) + "/oauth/v2/authorize";

        /// <summary>This sign-in's redirect address (the listener's prefix, ending with '/').</summary>
        public static string RedirectURI { get; set; }
        public static string CodeVerifier { get; set; }
        public static string CodeChallenge { get; set; }
        /// <summary>Sent with the sign-in and checked on the way back, so a stray reply is refused.</summary>
        public static string State { get; set; }
        /// <summary>The code the browser brought back, exchanged for the user's token.</summary>
        public static string OAuthCode { get; set; }

        /// <summary>The local address the browser is sent back to; a sign-in adds its own path below it.</summary>
        public static string GetRedirectURI()
        {
            return ConfigurationManager.AppSettings["SlackRedirectUri"] ?? "http://127.0.0.1:7910/slack";
        }

        /// <summary>length random bytes as unpadded Base64url text.</summary>
        public static string RandomDataBase64url(int length)
        {
            byte[] bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return Base64urlencodeNoPadding(bytes);
        }

        /// <summary>The SHA-256 of the text's ASCII bytes (the PKCE challenge of a verifier).</summary>
        public static byte[] Sha256(string text)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>Base64url without padding ('+' to '-', '/' to '_', no '=').</summary>
        public static string Base64urlencodeNoPadding(byte[] buffer)
        {
            return Convert.ToBase64String(buffer).Replace("+", "-").Replace("/", "_").Replace("=", "");
        }
    }
}
