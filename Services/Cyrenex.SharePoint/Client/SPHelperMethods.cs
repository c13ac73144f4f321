using System;
using System.Collections.Generic;
using System.Net;
using Cyrenex.SPMigrator.Helper;
using Cyrenex.SPMigrator.Helper.Common.Authentication;
using Cyrenex.SPMigrator.Helper.ConfigPackage;
using Cyrenex.SPMigrator.SKModels.Credentials;

namespace Cyrenex.SharePoint.Client
{
    /// <summary>SharePoint Online helpers of a run: the sign-in cookies of an account for a site.</summary>
    public class SPHelperMethods : IDisposable
    {
        private readonly CyrenexBaseConfig _config;

        public SPHelperMethods(CyrenexBaseConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Signs the account in at the identity platform for the site's SharePoint (the SharePoint
        /// migrator app, user name and password) and returns the sign-in cookies the site takes:
        /// FedAuth (the access token) and rtFa (the refresh token), for the site's cookie domain.
        /// A refused sign-in is logged and gives no cookies (null).
        /// </summary>
        public List<Cookie> GetCookiesForOnline(string siteUrl, Basic credentials)
        {
            try
            {
                var signIn = new SharePointAuth().GetAuthContext(new AuthorizeParameters
                {
                    UserName = credentials?.UserName,
                    Password = credentials?.Password,
                    Resource = SKHelper.GetDomianUrl(siteUrl)
                }, default(SPMigrator.SKModels.MigrationModule), usePassword: true, useRefreshToken: false);
                string domain = SKHelper.GetCookieDomainForOnline(siteUrl);
                return new List<Cookie>
                {
                    new Cookie("FedAuth", signIn.PrivateAccessToken, "/", domain) { HttpOnly = true, Expires = signIn.Expire },
                    new Cookie("rtFa", signIn.PrivateRefreshToken ?? string.Empty, "/", domain) { HttpOnly = true }
                };
            }
            catch (Exception ex) when (ex is OAuth2Exception || ex is InvalidOperationException || ex is WebException)
            {
                _config?.Logger?.LogException(ex, $"GetCookiesForOnline: signing {credentials?.UserName} in to {siteUrl} failed.");
                return null;
            }
        }

        public void Dispose()
        {
        }
    }
}
